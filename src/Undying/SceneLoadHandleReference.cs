using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Undying
{
    /// <summary>
    /// Kept in a scene loaded through the asset system: holds the load handle, so the scene can
    /// be unloaded through it.
    /// </summary>
    public class SceneLoadHandleReference : MonoBehaviour
    {
        private AsyncOperationHandle<SceneInstance> _handle;

        public void SetHandle(AsyncOperationHandle<SceneInstance> handle)
        {
            _handle = handle;
        }

        public AsyncOperationHandle<SceneInstance> GetHandle()
        {
            return _handle;
        }

        /// <summary>
        /// The reference among the scene's root objects, or null when the scene was not loaded
        /// through the asset system.
        /// </summary>
        public static SceneLoadHandleReference GetHandleReferenceInScene(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects())
            {
                if (root.TryGetComponent<SceneLoadHandleReference>(out var reference))
                {
                    return reference;
                }
            }

            return null;
        }
    }
}
