/*
 * Runs the game from the console: it installs the scene builder, loads build index 0 and steps the
 * engine once before printing the first status line. Each input line is split on spaces and handed
 * to Run, which presses menu buttons at once, holds the named keys for the given time and then
 * releases them. After each line that runs, Status prints the time, the scene, GameManager's
 * state, the player and any boss it finds. Reading stops at the end of input or at a line that
 * trims to "quit".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EvroDor.Boss;
using EvroDor.Core;
using EvroDor.Player;
using EvroDor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvroDor.Play
{
    /// <summary>
    /// Does Unity's part for the game and no more: loads the menu, then plays one line of standard
    /// input at a time (keys to hold and seconds, or a menu button) and prints a status line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Words that name keys to hold while the line's time passes; several can appear in one
        /// line.
        /// </summary>
        private static readonly Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode>
        {
            { "left", KeyCode.A }, { "right", KeyCode.D }, { "jump", KeyCode.Space }, { "attack", KeyCode.Mouse0 }, { "mask", KeyCode.E }
        };

        /// <summary>
        /// Words that press a button on whatever MainMenuController exists when the word is read;
        /// in a level there is none, so Run rejects the word.
        /// </summary>
        private static readonly Dictionary<string, Action<MainMenuController>> Buttons = new Dictionary<string, Action<MainMenuController>>
        {
            { "map", m => m.ShowMapScreen() }, { "main", m => m.ShowMainScreen() },
            { "level1", m => m.LoadLevel1() }, { "level2", m => m.LoadLevel2() }, { "level3", m => m.LoadLevel3() }
        };

        public static void Main()
        {
            // Must come before LoadScene, because scenes are only built in the sceneLoaded handler
            // this installs.
            Scenes.Install();
            SceneManager.LoadScene(0);
            EngineHost.Step();
            Console.WriteLine(Status());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    Console.WriteLine(Status());
                }
            }
        }

        /// <summary>
        /// Seconds starts at one frame and each number word replaces it, so "right jump 0.5" holds
        /// D and Space for half a second. On an unknown word, or a button with no menu, it returns
        /// false and nothing is held or stepped. Buttons named earlier in that line have already
        /// been pressed by then.
        /// </summary>
        private static bool Run(string[] words)
        {
            var keys = new List<KeyCode>();
            var seconds = EngineHost.FrameSeconds;
            foreach (var word in words)
            {
                if (Keys.TryGetValue(word, out var key))
                {
                    keys.Add(key);
                }
                else if (Buttons.TryGetValue(word, out var press))
                {
                    var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
                    if (menu == null)
                    {
                        Console.WriteLine("no menu here: " + word);
                        return false;
                    }
                    press(menu);
                }
                else if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && word != "wait")
                {
                    Console.WriteLine("unknown command: " + word);
                    return false;
                }
            }
            // All keys go down together, stay held for the whole step, and are released only after
            // it, so a line plays as one held chord.
            keys.ForEach(EngineHost.Press);
            EngineHost.StepSeconds(seconds);
            keys.ForEach(EngineHost.Release);
            return true;
        }

        /// <summary>
        /// Each part is added only if its object exists, so the main menu shows time, scene and
        /// GameManager values. The player part expects a PlayerHealth on the player's own object.
        /// </summary>
        private static string Status()
        {
            var s = string.Format(CultureInfo.InvariantCulture, "t={0:F2} scene={1}", Time.time, SceneManager.GetActiveScene().name);
            var gm = GameManager.Instance;
            if (gm != null)
            {
                s += string.Format(CultureInfo.InvariantCulture, " reality={0} progress={1} fatigue={2:F2}", gm.CurrentState, gm.ProgressLevel, gm.RealityFatigue);
            }
            var player = UnityEngine.Object.FindObjectOfType<PlayerController2D>();
            if (player != null)
            {
                var health = player.GetComponent<PlayerHealth>();
                var p = player.transform.position;
                s += string.Format(CultureInfo.InvariantCulture, " player={0:F0}/{1:F0} pos=({2:F2}, {3:F2}) grounded={4}", health.CurrentHealth, health.MaxHealth, p.x, p.y, player.IsGrounded);
            }
            var boss = UnityEngine.Object.FindObjectOfType<BossHealth>();
            if (boss != null)
            {
                s += string.Format(CultureInfo.InvariantCulture, " boss={0:F0}/{1:F0}", boss.CurrentHealth, boss.MaxHealth);
            }
            return s;
        }
    }
}
