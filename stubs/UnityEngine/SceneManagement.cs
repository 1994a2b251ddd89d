// Stand-in for Unity's SceneManager: a build list the host sets, loads at the end of the frame,
// and sceneLoaded, where the host builds the scene's objects. Own code; no scene files.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal static readonly List<string> BuildList = new List<string>();
        private static Scene _active = new Scene { buildIndex = -1 };
        private static int? _pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => BuildList.Count;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= BuildList.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " is not in the build list");
                return;
            }
            _pending = sceneBuildIndex;
        }

        /// <summary>
        /// Only an exact entry of the build list matches here, while Unity's LoadScene also accepts
        /// a scene's path.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            var index = BuildList.IndexOf(sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' is not in the build list");
                return;
            }
            _pending = index;
        }

        internal static void Reset()
        {
            BuildList.Clear();
            sceneLoaded = null;
            _pending = null;
            _active = new Scene { buildIndex = -1 };
        }

        internal static void FlushPendingLoad()
        {
            if (_pending == null)
            {
                return;
            }
            var index = _pending.Value;
            _pending = null;
            World.UnloadScene(false);
            _active = new Scene { buildIndex = index, name = BuildList[index] };
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }
}
