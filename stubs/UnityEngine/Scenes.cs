// Stand-in for the engine's scene management (UnityEngine.SceneManagement): one scene at a time.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        static int lastHandle;
        static Scene active;
        internal static readonly Scene dontDestroyOnLoad = new Scene { handle = -1, name = "DontDestroyOnLoad" };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: builds a scene's content, as the engine would from the scene file.</summary>
        public static Action<Scene> sceneBuilder;

        public static Scene GetActiveScene() => active;

        internal static bool IsRunning(Scene s) => s.IsValid() && (s.handle == active.handle || s.handle == dontDestroyOnLoad.handle);

        /// <summary>Drops the previous scene's objects, but those kept by DontDestroyOnLoad or DontSave.</summary>
        public static void LoadScene(string sceneName)
        {
            var old = active.handle;
            foreach (var go in Object.Live<GameObject>().Where(g => g.scene.handle == old && old != 0 && (g.hideFlags & HideFlags.DontSave) == 0))
                go.DestroyTree();
            lock (Object.registry) Object.registry.RemoveAll(o => o.destroyed);
            active = new Scene { handle = ++lastHandle, name = sceneName.Split('/').Last() };
            sceneBuilder?.Invoke(active);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
