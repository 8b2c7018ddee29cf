/*
 * Replaces the current map scene. On start, it unloads the first loaded scene whose name begins
 * with map_, loads the referenced scene additively through Addressables, and stores the load
 * handle with the level service. OnUpdate returns Running until that async start has finished.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;


public class ChangeMap : Action
{
    public AssetReferenceWrapper SceneReferenceWrapper;
    private TaskStatus result;

    public override async void OnStart()
    {
        result = TaskStatus.Running;
        
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
            // Only the first matching scene is unloaded, because the loop stops after it.
            if (scene.name.StartsWith("map_"))
            {
                await UnloadSceneAsync(scene);
                break;
            }
        }
        
        // 加载新场景
        var handle = UnityEngine.AddressableAssets.Addressables.LoadSceneAsync(SceneReferenceWrapper.asset, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        // This awaits the load, so the success status below is set only once the
        // scene is loaded.
        await handle.Task;
        
        Undying.Service.LevelService.StoreSceneLoadHandleInScene(handle);
        result = TaskStatus.Success;
    }

    private static async System.Threading.Tasks.Task UnloadSceneAsync(UnityEngine.SceneManagement.Scene scene)
    {
        // A scene with a stored handle reference is unloaded through Addressables with that
        // handle. Any other scene falls back to the SceneManager unload, which logs its progress
        // each frame.
        var handleReference = Undying.SceneLoadHandleReference.GetHandleReferenceInScene(scene);
        if (handleReference != null)
        {
            await UnityEngine.AddressableAssets.Addressables.UnloadSceneAsync(handleReference.GetHandle(), true).Task;
        }
        else
        {
            var op = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
            while (!op.isDone)
            {
                Debug.Log($"卸载场景{scene.name},进度:{op.progress}");
                await System.Threading.Tasks.Task.Yield();
            }
        }
    }

    public override TaskStatus OnUpdate()
    {
        return result;
    }
}
