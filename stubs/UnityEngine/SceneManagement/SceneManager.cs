// Stand-in for UnityEngine.SceneManagement: scenes are loaded by name as empty scenes, raising the engine's events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public partial struct Scene : IEquatable<Scene>
    {
        internal int handle;
        internal string name_;

        public string name => name_;
        /// <summary>
        /// Follows the order in which scene names were first opened, starting at 0, rather than the
        /// build settings the engine reads.
        /// </summary>
        public int buildIndex => handle - 1;
        public bool isLoaded
        {
            get
            {
                var h = handle;
                return h != 0 && SceneManager.loaded.Any(s => s.handle == h);
            }
        }
        public bool IsValid() => handle != 0;
        /// <summary>
        /// A path built from the name, whereas the engine gives the scene asset's real path.
        /// </summary>
        public string path => name_ == null ? null : $"Assets/Scenes/{name_}.unity";

        public GameObject[] GetRootGameObjects()
        {
            var h = handle;
            return StandIn.Engine.Objects.Where(g => !g.keptOnLoad && g.scene.handle == h && g.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static partial class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly Dictionary<string, int> handles = new Dictionary<string, int>();
        static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => loaded.Count;

        // A fresh start has only its first scene.
        internal static void ResetState()
        {
            loaded.Clear();
            active = default;
        }

        public static Scene GetActiveScene()
        {
            // With no scene loaded, an empty scene named Boot is opened, whereas the engine always
            // has an active scene.
            if (active.handle == 0) active = Open("Boot");
            return active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = active;
            active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => loaded[index];
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        static Scene Open(string name)
        {
            if (!handles.TryGetValue(name, out var h)) handles[name] = h = handles.Count + 1;
            var scene = new Scene { handle = h, name_ = name };
            if (!loaded.Contains(scene)) loaded.Add(scene);
            return scene;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loaded.ToList()) Unload(s);
            }
            // Any name opens an empty scene here, where the engine fails for a scene not in the
            // build.
            var scene = Open(sceneName);
            if (mode == LoadSceneMode.Single) SetActiveScene(scene);
            Time.levelLoadTime = Time.time;
            sceneLoaded?.Invoke(scene, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
            => LoadScene("Scene" + sceneBuildIndex, mode);

        static void Unload(Scene scene)
        {
            GetActiveScene();
            foreach (var go in StandIn.Engine.Objects.Where(g => g.scene == scene && !g.keptOnLoad && g.transform.parent == null).ToList())
            {
                Object.DestroyImmediate(go);
            }
            loaded.Remove(scene);
            sceneUnloaded?.Invoke(scene);
        }
    }
}
