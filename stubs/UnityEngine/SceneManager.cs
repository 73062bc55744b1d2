// Stand-in for UnityEngine.SceneManagement: scenes are registered by name with a build action (the start program
// lays each scene out in code); LoadScene destroys the old scene's root objects (not DontDestroyOnLoad ones), runs
// the build, makes the scene active and raises sceneLoaded.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        private readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name => m_Name ?? "";
    }

    public class SceneManager
    {
        internal const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";

        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        private static string s_Active = "";
        private static string s_Loading;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The scene new root objects belong to: the one being built, else the active one.</summary>
        internal static string SceneForNewObjects => s_Loading ?? s_Active;

        /// <summary>Stand-in hook: build creates the scene's objects when the scene is loaded.</summary>
        public static void RegisterScene(string name, Action build) => s_Scenes[name] = build;

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>Loads at once. Objects already passed to Destroy go first (their frame has ended by the time the
        /// engine loads a scene); Single then destroys every root object not marked DontDestroyOnLoad.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !s_Scenes.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.FlushDestroys();
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.LiveObjects())
                    if (Object.IsAlive(go) && go.transform.parent is null && go.m_SceneName != DontDestroyOnLoadSceneName)
                        Engine.DestroyNow(go);
            }
            string previous = s_Loading;
            s_Loading = sceneName;
            try { build(); }
            finally { s_Loading = previous; }
            if (mode == LoadSceneMode.Single) s_Active = sceneName;
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        internal static void Clear()
        {
            s_Scenes.Clear();
            s_Active = "";
            s_Loading = null;
            sceneLoaded = null;
        }
    }
}
