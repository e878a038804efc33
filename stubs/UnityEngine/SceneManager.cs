// Stand-in for Unity's SceneManager: a scene is a builder that the host registers under the scene's name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return name != null; } }
        public bool IsValid() { return name != null; }

        public GameObject[] GetRootGameObjects()
        {
            return EngineLoop.SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray();
        }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> order = new List<string>();
        static Scene active;
        static string pendingName;
        static AsyncOperation pendingOperation;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void Register(string sceneName, Action builder)
        {
            if (!builders.ContainsKey(sceneName)) order.Add(sceneName);
            builders[sceneName] = builder;
        }

        public static int sceneCount { get { return active.name == null ? 0 : 1; } }

        public static Scene GetActiveScene() { return active; }

        /// <summary>
        /// The index is ignored and the single active scene comes back for any value, unlike Unity,
        /// which returns the scene at that position among loaded scenes.
        /// </summary>
        public static Scene GetSceneAt(int index) { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(order[sceneBuildIndex]); }

        /// <summary>
        /// The mode argument is ignored here: the load always replaces the current scene and
        /// sceneLoaded reports Single, unlike Unity, where Additive keeps loaded scenes open.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return;
            pendingName = sceneName;
            pendingOperation = null;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return null;
            pendingName = sceneName;
            // Progress is 0.9 at once, whereas Unity's progress climbs while loading and stops at
            // 0.9 only while activation is held back.
            pendingOperation = new AsyncOperation { progress = 0.9f };
            return pendingOperation;
        }

        static bool Known(string sceneName)
        {
            if (builders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            return false;
        }

        internal static void Reset()
        {
            active = default(Scene);
            pendingName = null;
            pendingOperation = null;
        }

        internal static void RunPendingLoad()
        {
            if (pendingName == null) return;
            if (pendingOperation != null && !pendingOperation.allowSceneActivation) return;
            string sceneName = pendingName;
            AsyncOperation op = pendingOperation;
            pendingName = null;
            pendingOperation = null;
            Load(sceneName);
            if (op != null)
            {
                op.progress = 1f;
                op.isDone = true;
            }
        }

        static void Load(string sceneName)
        {
            EngineLoop.DestroyScene();
            active = new Scene { name = sceneName, buildIndex = order.IndexOf(sceneName) };
            Time.OnSceneLoaded();
            EngineLoop.BeginDeferredAwake();
            try
            {
                builders[sceneName]();
            }
            finally
            {
                EngineLoop.EndDeferredAwake();
            }
            if (sceneLoaded != null) sceneLoaded(active, LoadSceneMode.Single);
        }
    }
}
