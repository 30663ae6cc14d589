// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are not files; the host registers, for each
// build index and name, the code that builds the scene. Loading happens at the start of the next frame, as
// in Unity: a Single load first destroys every object not marked DontDestroyOnLoad; then the builder runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static class SceneManager
    {
        private sealed class Registration
        {
            public int BuildIndex;
            public string Name;
            public Action Build;
        }

        private static readonly List<Registration> s_scenes = new List<Registration>();
        private static readonly List<KeyValuePair<Registration, LoadSceneMode>> s_pending = new List<KeyValuePair<Registration, LoadSceneMode>>();

        // Host-facing: what loading the scene with this build index or name builds.
        public static void Register(int buildIndex, string name, Action build)
        {
            s_scenes.RemoveAll(r => r.BuildIndex == buildIndex || r.Name == name);
            s_scenes.Add(new Registration { BuildIndex = buildIndex, Name = name, Build = build });
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Queue(s_scenes.Find(r => r.BuildIndex == sceneBuildIndex), "build index " + sceneBuildIndex, mode);
        }

        private static void Queue(Registration scene, string what, LoadSceneMode mode)
        {
            if (scene == null)
            {
                Debug.LogError("Scene " + what + " couldn't be loaded because it has not been added to the build settings (no scene registered).");
                return;
            }
            s_pending.Add(new KeyValuePair<Registration, LoadSceneMode>(scene, mode));
        }

        internal static void ProcessPendingLoad()
        {
            while (s_pending.Count > 0)
            {
                KeyValuePair<Registration, LoadSceneMode> load = s_pending[0];
                s_pending.RemoveAt(0);
                if (load.Value == LoadSceneMode.Single)
                {
                    Lifecycle.DestroySceneObjects();
                }
                try
                {
                    load.Key.Build();
                }
                catch (Exception e)
                {
                    Debug.LogExceptionInternal(e);
                }
            }
        }

        internal static void ResetRegistrations()
        {
            s_scenes.Clear();
            s_pending.Clear();
        }
    }
}
