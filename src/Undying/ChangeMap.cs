/*
 * Bolt wait unit that swaps the current map. It unloads the first loaded scene whose name starts
 * with "map_", additively loads the Addressables scene from the SceneReference input, stores the
 * load handle in the new scene when loading succeeded, and then fires exit. UnloadSceneAsync takes
 * the Addressables unload path when the scene carries a stored handle reference and the plain
 * SceneManager path otherwise.
 */
using Bolt;
using Cysharp.Threading.Tasks;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using Undying.Service;

namespace Undying
{
    public class ChangeMap : WaitUnit
    {
        public ValueInput SceneReferenceWrapper;

        protected override void Definition()
        {
            base.Definition();
            SceneReferenceWrapper = ValueInput<AssetReferenceWrapper>("SceneReference", null);
        }

        protected override IEnumerator Await(Flow flow)
        {
            AssetReferenceWrapper wrapper = flow.GetValue<AssetReferenceWrapper>(SceneReferenceWrapper);

            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.name.StartsWith("map_"))
                {
                    yield return UnloadSceneAsync(scene).ToCoroutine();
                    // Only one map scene is unloaded; stopping here also keeps the loop from
                    // reading scene indices that shift after the unload.
                    break;
                }
            }

            var handle = Addressables.LoadSceneAsync(wrapper.asset, LoadSceneMode.Additive);
            yield return handle;
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                LevelService.StoreSceneLoadHandleInScene(handle);
            }

            yield return exit;
        }

        private static async UniTask UnloadSceneAsync(Scene scene)
        {
            var handleRef = SceneLoadHandleReference.GetHandleReferenceInScene(scene);
            if (handleRef != null)
            {
                // Scenes loaded through Addressables are unloaded with their load handle so
                // Addressables also releases the scene's resources.
                await Addressables.UnloadSceneAsync(handleRef.GetHandle()).Task;
            }
            else
            {
                AsyncOperation op = SceneManager.UnloadSceneAsync(scene);

                while (!op.isDone)
                {
                    // 期间可以执行其他任务
                    Debug.Log($"卸载场景{scene.name},进度:{op.progress}");
                    await System.Threading.Tasks.Task.Yield(); // 确保协程继续
                }
            }
        }
    }
}
