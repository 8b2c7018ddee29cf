/*
 * Loads an addressable scene additively once per play session and exposes check and unload
 * operations through SingletonSceneService delegates. OnLoad installs the delegates. OnMonoStart
 * starts the asynchronous load if the scene is not yet loaded and the reference holds no loaded
 * asset. OnApplicationQuit clears the delegates and releases the asset. The scene counts as ready
 * only when the static _singleSceneLoaded flag is set and a lookup by scene name succeeds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/SingletonSceneSystem")]
    public class SingletonSceneSystem : GameSystem.GameSystemBase
    {
        private static bool _singleSceneLoaded = false;

        const string SingletonSceneName = "SingletonScene";
        [SerializeField] private AssetReference singletonSceneReference;
        private AsyncOperationHandle<SceneInstance> _handle = new AsyncOperationHandle<SceneInstance>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reload()
        {
            _singleSceneLoaded = false;
        }

        protected override void OnLoad()
        {
            RegisterServiceImpl();
        }
        
        protected override void OnMonoStart()
        {
            if (!CheckSingletonSceneInitialized() && !(singletonSceneReference.IsValid()))
            {
                LoadSingletonScene();
            }
        }

        protected override void OnApplicationQuit()
        {
            SingletonSceneService.CheckSingletonSceneInitializedImpl = null;
            SingletonSceneService.UnloadSingletonSceneImpl = null;
            
            if (singletonSceneReference != null && singletonSceneReference.IsValid())
            {
                singletonSceneReference.ReleaseAsset();
            }
            
            //释放DOTween动态申请的key
            DOTween.Clear(true);
        }

        private void LoadSingletonScene()
        {
            // The load is cancelled if the GlobalRuntime object is destroyed before it finishes.
            var cancellationToken = GlobalRuntime.Instance.gameObject.GetCancellationTokenOnDestroy();
            LoadSingletonSceneAsync(cancellationToken).Forget();
        }

        private async UniTaskVoid LoadSingletonSceneAsync(CancellationToken token)
        {
            Debug.Log("开始加载SingletonScene");
            // Additive load that activates the scene on completion, at priority 100.
            _handle = singletonSceneReference.LoadSceneAsync(LoadSceneMode.Additive, true, 100);
            while (!_handle.Task.IsCompleted)
            {
                // Cancellation throws out of the loop, so the flag stays false and the inform
                // queue is not cleared.
                token.ThrowIfCancellationRequested();
                await UniTask.Yield();
            }
            // The task has already completed here, so this wait returns without blocking.
            _handle.WaitForCompletion();
            _singleSceneLoaded = true;
            UIService.ClearInformQueue();
            Debug.Log("加载SingletonScene完成");
        }

        private void UnloadSingletonScene()
        {
            if (_handle.IsValid())
            {
                Addressables.UnloadSceneAsync(_handle);
                // The flag drops as soon as the unload is requested, so
                // CheckSingletonSceneInitialized reports false while the unload is still running.
                _singleSceneLoaded = false;
            }
        }
         
        private void RegisterServiceImpl()
        {
            SingletonSceneService.CheckSingletonSceneInitializedImpl = CheckSingletonSceneInitialized;
            SingletonSceneService.UnloadSingletonSceneImpl = UnloadSingletonScene;
        }
        
        /// <summary>
        /// 检查SingletonScene是否被初始化过了
        /// </summary>
        private bool CheckSingletonSceneInitialized()
        {
            return SceneManager.GetSceneByName(SingletonSceneName).IsValid() && _singleSceneLoaded;
        }
    }
}
