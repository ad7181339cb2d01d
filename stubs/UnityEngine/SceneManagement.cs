// Stand-in for the Unity engine: scene loading, by the builders registered with UnityPlayer.RegisterScene.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single, Additive
    }

    public struct Scene
    {
        internal Scene(string path)
        {
            this.path = path;
            name = UnityPlayer.LastPart(path);
            if (name.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 6);
        }

        /// <summary>The last part of the registered path, e.g. "1" for "Scene/Levels/Classic/1".</summary>
        public string name { get; }
        public string path { get; }
    }

    /// <summary>
    /// Names match a registered path or its last part, case-insensitively. A load takes effect at
    /// the start of the next frame: objects not kept by DontDestroyOnLoad are destroyed, the
    /// builder runs, the new objects wake in creation order, then sceneLoaded is raised.
    /// </summary>
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => UnityPlayer.ActiveScene;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        /// <summary>
        /// progress reaches 0.9 on the next frame and holds there while allowSceneActivation is
        /// false; once allowed, the scene loads on the next frame and isDone turns true.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var key = UnityPlayer.ResolveScene(sceneName);
            if (key == null) return null;
            var operation = new AsyncOperation(key, mode);
            UnityPlayer.Loads.Add(operation);
            return operation;
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(scene, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
