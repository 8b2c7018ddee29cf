/*
 * Swaps which map scene is loaded. Each method unloads the first loaded scene whose name starts
 * with "map_" and then loads one of two serialized Addressables scene references additively. A
 * scene that carries a SceneLoadHandleReference is released through Addressables with its stored
 * handle. Any other map scene is unloaded through SceneManager, and its progress is logged every
 * frame. The two methods differ only in which reference they load.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace Undying
{
    public class MapChangeTest : MonoBehaviour
    {
        /// <summary>
        /// Loaded by LoadSceneA; sceneB plays the same role for LoadSceneB.
        /// </summary>
        [SerializeField] private AssetReference sceneA;
        [SerializeField] private AssetReference sceneB;
        
        async Cysharp.Threading.Tasks.UniTask LoadSceneA()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                // The prefix test is case-sensitive here, whereas MapSceneLoader lowercases the
                // name first, so a scene named "Map_x" is skipped by this loop.
                if (scene.name.StartsWith("map_"))
                {
                    var loadHandleReference = SceneLoadHandleReference.GetHandleReferenceInScene(scene);

                    // A handle reference means the scene came in through Addressables, so it is
                    // unloaded with that handle; the true argument releases the handle once the
                    // unload completes.
                    if (loadHandleReference != null)
                    {
                        var instanceHandle = loadHandleReference.GetHandle();
                        var op = Addressables.UnloadSceneAsync(instanceHandle, true);
                        await op.Task;
                        // Stopping after the first match unloads exactly one map scene and avoids
                        // continuing an index loop over a scene list that the unload has just
                        // shrunk.
                        break;
                    }
                    else
                    {
                        var op = SceneManager.UnloadSceneAsync(scene);
                        while (!op.isDone)
                        {
                            Debug.Log($"卸载场景{scene.name},进度:{op.progress}");
                            // Yields once per poll so the loop re-checks isDone later instead of
                            // blocking the frame.
                            await Task.Yield();
                        }
                        break;
                    }
                }
            }

            
            // The new scene is loaded additively and activated on load, and only after the old map
            // has finished unloading.
            var handle = Addressables.LoadSceneAsync(sceneA, UnityEngine.SceneManagement.LoadSceneMode.Additive, true);
            await handle.Task;
        }
        
        async Cysharp.Threading.Tasks.UniTask LoadSceneB()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.StartsWith("map_"))
                {
                    var loadHandleReference = SceneLoadHandleReference.GetHandleReferenceInScene(scene);

                    if (loadHandleReference != null)
                    {
                        var instanceHandle = loadHandleReference.GetHandle();
                        var op = Addressables.UnloadSceneAsync(instanceHandle, true);
                        await op.Task;
                        break;
                    }
                    else
                    {
                        var op = SceneManager.UnloadSceneAsync(scene);
                        while (!op.isDone)
                        {
                            Debug.Log($"卸载场景{scene.name},进度:{op.progress}");
                            await Task.Yield();
                        }
                        break;
                    }
                }
            }

            
            var handle = Addressables.LoadSceneAsync(sceneB, UnityEngine.SceneManagement.LoadSceneMode.Additive, true);
            await handle.Task;
        }
    }
}
