/*
 * Switches between a main screen and a map screen, and exposes public methods that load one of
 * three level scenes by configured build index. Start opens on the main screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvroDor.UI
{
    public sealed class MainMenuController : MonoBehaviour
    {
        [Header("Screens")]
        [SerializeField] private GameObject _mainScreen;
        [SerializeField] private GameObject _mapScreen;

        [Header("Level scene build indices (from Build Settings)")]
        [SerializeField] private int _level1SceneIndex = 1;
        [SerializeField] private int _level2SceneIndex = 2;
        [SerializeField] private int _level3SceneIndex = 3;

        private void Start()
        {
            ShowMainScreen();
        }

        /// <summary>
        /// Each screen reference is optional; when both are set, they always end up in opposite
        /// active states.
        /// </summary>
        public void ShowMainScreen()
        {
            if (_mainScreen != null)
            {
                _mainScreen.SetActive(true);
            }

            if (_mapScreen != null)
            {
                _mapScreen.SetActive(false);
            }
        }

        public void ShowMapScreen()
        {
            if (_mainScreen != null)
            {
                _mainScreen.SetActive(false);
            }

            if (_mapScreen != null)
            {
                _mapScreen.SetActive(true);
            }
        }

        public void LoadLevel1()
        {
            LoadSceneByIndex(_level1SceneIndex);
        }

        public void LoadLevel2()
        {
            LoadSceneByIndex(_level2SceneIndex);
        }

        public void LoadLevel3()
        {
            LoadSceneByIndex(_level3SceneIndex);
        }

        /// <summary>
        /// A negative index returns without loading, so setting a level's index to -1 makes its
        /// load method a no-op. Other values go straight to SceneManager.LoadScene.
        /// </summary>
        private void LoadSceneByIndex(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0)
            {
                return;
            }

            SceneManager.LoadScene(sceneBuildIndex);
        }
    }
}
