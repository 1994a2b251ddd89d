/*
 * Tests the main menu scene and two TextMeshPro input validators. The menu test swaps screens,
 * then reloads the menu scene for each level-load method and checks the active build index. The
 * validator tests call Validate directly with a ref text and caret. A return of char 0 means the
 * character was rejected, and the text and caret stay as they were.
 */
using EvroDor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace EvroDor.Tests
{
    public sealed class MenuTests : GameTest
    {
        [Fact]
        public void MainMenuShowsMainAtStartSwapsScreensAndLoadsEachLevel()
        {
            Load(0);
            var menu = Find<MainMenuController>();
            var main = Named(menu, "MainScreen");
            var map = Named(menu, "MapScreen");
            // The extra frame lets the menu set up its starting screen before the check.
            EngineHost.Step();
            Assert.True(main.activeSelf);
            Assert.False(map.activeSelf);

            menu.ShowMapScreen();
            Assert.False(main.activeSelf);
            Assert.True(map.activeSelf);
            menu.ShowMainScreen();
            Assert.True(main.activeSelf);
            Assert.False(map.activeSelf);

            var loads = new System.Action<MainMenuController>[] { m => m.LoadLevel1(), m => m.LoadLevel2(), m => m.LoadLevel3() };
            for (var level = 1; level <= 3; level++)
            {
                // Each level load leaves scene 0, so the menu is loaded and found again before the
                // next method is called.
                Load(0);
                loads[level - 1](Find<MainMenuController>());
                EngineHost.Step();
                Assert.Equal(level, SceneManager.GetActiveScene().buildIndex);
            }
        }

        [Fact]
        public void DigitValidatorAppendsDigitsAndRejectsTheRest()
        {
            var validator = ScriptableObject.CreateInstance<TMP_DigitValidator>();
            var text = "12";
            var pos = 2;
            Assert.Equal('3', validator.Validate(ref text, ref pos, '3'));
            Assert.Equal("123", text);
            Assert.Equal(3, pos);
            foreach (var ch in "a-/ :")
            {
                Assert.Equal((char)0, validator.Validate(ref text, ref pos, ch));
            }
            Assert.Equal("123", text);
            Assert.Equal(3, pos);
        }

        [Fact]
        public void PhoneValidatorMasksTenDigitsAndRejectsTheRest()
        {
            var validator = ScriptableObject.CreateInstance<TMP_PhoneNumberValidator>();
            var text = string.Empty;
            var pos = 0;
            // Nine digits come back unchanged. The tenth, 7, completes "(555) 123-4567" with the
            // caret at 14, the full length, so the mask adds the brackets, space and dash.
            foreach (var ch in "555123456")
            {
                Assert.Equal(ch, validator.Validate(ref text, ref pos, ch));
            }
            Assert.Equal((char)0, validator.Validate(ref text, ref pos, 'x'));
            Assert.Equal((char)0, validator.Validate(ref text, ref pos, '-'));
            validator.Validate(ref text, ref pos, '7');
            Assert.Equal("(555) 123-4567", text);
            Assert.Equal(14, pos);
        }
    }
}
