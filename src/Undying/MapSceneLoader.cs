/*
 * Makes sure a map scene is present when this object starts. If no loaded scene's name starts with
 * "map_" (case-insensitive), it loads the current level's map additively through Addressables. The
 * scene reference is customMap when that reference's runtime key is a non-empty string, otherwise
 * the one levelMapData returns for the level id from LevelService. Once the load completes, the
 * operation handle is passed to LevelService.StoreSceneLoadHandleInScene.
 */
using Cysharp.Threading.Tasks;
using GraphProcessor;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Undying.Service;
using Undying.World;

namespace Undying
{
    public class MapSceneLoader : MonoBehaviour
    {
        [SerializeField] private LevelMapData levelMapData;
        [SerializeField] private AssetReference customMap;

        private float preloadTimer;
        private float loadSceneTimer;
        
        private void Awake()
        {
            Debug.Log("[MapSceneLoader]Awake");
        }
        
        void Start()
        {
            Debug.Log("[MapSceneLoader]Start");
            var currentLevelId = LevelService.GetCurrentLevelId();
            
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.ToLower().StartsWith("map_"))
                {
                    // Any already-loaded map scene, for example one opened in the editor or loaded
                    // earlier, means nothing is loaded here.
                    return;
                }
            }

            Debug.Log($"map未准备就绪,尝试自动加载");
            
            // Fire-and-forget: Start returns immediately and the map finishes loading on later
            // frames.
            LoadMapSceneAsync(currentLevelId).Forget();
        }

        async UniTask LoadMapSceneAsync(string levelId)
        {
            var assetReference = GetMapAssetReference(levelId);

            // A reference without a valid runtime key ends the load quietly, with no scene
            // requested.
            if (!assetReference.RuntimeKeyIsValid())
                return;
            
            Debug.Log($"SubObjectName:{assetReference.SubObjectName}");

            await LoadMapSceneByAssetReferenceAsync(assetReference);
        }

        async UniTask LoadMapSceneByAssetReferenceAsync(AssetReference assetReference)
        {
            var handle = Addressables.LoadSceneAsync(assetReference, UnityEngine.SceneManagement.LoadSceneMode.Additive, true);
            
            await WaitSceneLoadAsync(handle);
        }

        async UniTask<SceneInstance> WaitSceneLoadAsync(AsyncOperationHandle<SceneInstance> handle)
        {
            await handle.ToUniTask(this);

            // The handle is stored only after the load has completed, so it refers to a finished
            // scene instance.
            LevelService.StoreSceneLoadHandleInScene(handle);
            
            return handle.Result;
        }

        AssetReference GetMapAssetReference(string levelId)
        {
            // The key is read as a string, so a non-string key counts as empty and the level-based
            // reference from levelMapData is used.
            if (string.IsNullOrEmpty(customMap.RuntimeKey as string))
            {
                return levelMapData.GetMapSceneAssetReferenceInstanced(levelId);
            }
            else
            {
                return customMap;
            }
        }

        string GetMapSceneName()
        {
            var levelId = LevelService.GetCurrentLevelId();
            var mapSceneName = string.Empty;

            var assetReference = GetMapAssetReference(levelId);

            return mapSceneName.Replace(".unity",string.Empty);
        }
    }
}
