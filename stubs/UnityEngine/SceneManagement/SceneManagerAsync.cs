// Stand-in for UnityEngine.SceneManagement's asynchronous loads and moves: operations that complete on the next frame.
namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
            => AsyncOperation.CompleteAfterFrames(1, () => LoadScene(sceneName, mode));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) return null;
            return AsyncOperation.CompleteAfterFrames(1, () =>
            {
                if (scene.isLoaded) Unload(scene);
            });
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        // Moves a root object into another loaded scene.
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.isLoaded || go.transform.parent != null) return;
            go.keptOnLoad = false;
            foreach (var t in go.transform.SelfAndDescendants()) t.gameObject.scene = scene;
        }
    }
}
