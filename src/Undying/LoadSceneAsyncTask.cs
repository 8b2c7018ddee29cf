/*
 * Loads one scene additively through Addressables, by address or by asset reference, as a loading
 * task driven by the Preloader. OnStart issues the load, OnUpdate is polled each frame until it
 * reports completion, and OnFinished runs on a later frame. GetProgress passes the load's percent
 * to the Preloader's progress bar. Between OnStart and OnFinished, a coroutine hosted on
 * Preloader.Instance logs progress about once a second. When the scene is not activated on load,
 * ActivateAsync activates it afterwards and then stores the handle through LevelService.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using System.Threading;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Undying
{
    /// <summary>
    /// 加载场景任务
    /// </summary>
    public class LoadSceneAsyncTask : ILoadingTask
    {
        private const bool useFakeProgress = false;

        private enum LoadMode
        {
            Address,
            AssetReference,
        }

        private LoadMode _loadMode;

        private readonly string _sceneAddress;
        private readonly AssetReference _sceneReference;
        private string _sceneName;

        private float timer;

        /// <summary>
        /// Reads the handle's result, so it means something only after OnStart has issued a load
        /// and the handle is done.
        /// </summary>
        public SceneInstance SceneInstance => handle.Result;
        private AsyncOperationHandle<SceneInstance> handle;
        private AsyncOperation op;

        private float fakeProgress = 0;
        private Coroutine _logCoroutine;

        public override string ToString()
        {
            // 根据不同的加载模式返回不同的字符串表示
            if (!string.IsNullOrEmpty(_sceneAddress))
            {
                return $"LoadSceneAsyncTask({_sceneAddress})";
            }

            return $"LoadSceneAsyncTask({_sceneName})";
        }


        private bool activeOnLoad = true;

        /// <summary>
        /// activeOnLoad defaults to false here, overriding the field initializer, so callers that
        /// omit it must call ActivateAsync to activate the scene.
        /// </summary>
        public LoadSceneAsyncTask(string sceneAddress, string sceneName, bool activeOnLoad = false)
        {
            _loadMode = LoadMode.Address;
            _sceneAddress = sceneAddress;
            _sceneName = sceneName;
            this.activeOnLoad = activeOnLoad;
        }

        public LoadSceneAsyncTask(AssetReference assetReference, string sceneName, bool activeOnLoad = false)
        {
            _loadMode = LoadMode.AssetReference;
            _sceneReference = assetReference;
            _sceneName = sceneName;
            this.activeOnLoad = activeOnLoad;
        }

        public void OnStart()
        {
            Debug.Log($"Task:{this} 开始,Time;{Time.realtimeSinceStartup}");
            switch (_loadMode)
            {
                case LoadMode.Address:
                    // On a missing address or reference, the method returns before the handle
                    // exists, so OnUpdate reports done at once and GetProgress reports zero.
                    if (string.IsNullOrEmpty(_sceneAddress))
                    {
                        Debug.LogError("sceneAddress为空");
                        return;
                    }

                    // Loads additively, activating only when activeOnLoad is set, keeping existing
                    // scenes, such as the singleton scene, loaded.
                    handle = Addressables.LoadSceneAsync(_sceneAddress,
                        LoadSceneMode.Additive, activeOnLoad);
                    break;
                case LoadMode.AssetReference:
                    if (_sceneReference == null)
                    {
                        Debug.LogError("_sceneReference为空");
                        return;
                    }

                    handle = Addressables.LoadSceneAsync(_sceneReference,
                        LoadSceneMode.Additive, activeOnLoad);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // Holds the start timestamp; OnFinished later replaces it with the elapsed seconds.
            timer = Time.realtimeSinceStartup;
            _logCoroutine = Preloader.Instance.StartCoroutine(LogLoop());
        }

        /// <summary>
        /// True once the load is done, and also when no valid handle exists, so a start that issued
        /// no load still lets the queue move on.
        /// </summary>
        public bool OnUpdate()
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Handle 无效");
                return true;
            }

            if (handle.IsDone)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 执行时机:场景加载完成
        /// </summary>
        public void OnFinished()
        {
            // 场景加载完成绑定句柄
            if (activeOnLoad)
            {
                // Only scenes activated on load store their handle here; deferred scenes store it
                // in ActivateAsync after activation.
                LevelService.StoreSceneLoadHandleInScene(handle);
            }

            Debug.Log($"Task:{this} 完成,Time;{Time.realtimeSinceStartup}");


            // Turns the start timestamp into the load duration, e.g. a start at 10.0 and a finish
            // at 12.5 give 2.5 seconds.
            timer = Time.realtimeSinceStartup - timer;

            // Stops the log loop on the same Preloader host that started it.
            Preloader.Instance.StopCoroutine(_logCoroutine);
            _logCoroutine = null;
        }

        public float GetWeight()
        {
            return 1f;
        }

        public float GetProgress()
        {
            if (!handle.IsValid())
            {
                return 0f;
            }

            return handle.PercentComplete;
        }

        public async UniTask ActivateAsync(CancellationToken token)
        {
            Debug.Log($"Start Active : {_sceneName},frameCount:{Time.frameCount}");
            // Awaits Unity's scene activation and throws if the token is cancelled, in which case
            // the handle is not stored.
            await handle.Result.ActivateAsync().ToUniTask(cancellationToken: token);

            LevelService.StoreSceneLoadHandleInScene(handle);

            Debug.Log($"Active Finish : {_sceneName},frameCount:{Time.frameCount}");
        }

        /// <summary>
        /// Logs progress and elapsed time, then waits one real-time second plus one frame, so lines
        /// come slightly over a second apart until the coroutine is stopped.
        /// </summary>
        private IEnumerator LogLoop()
        {
            while (true)
            {
                Debug.Log(
                    $"Task:{this},Progress:{GetProgress()},Time:{Time.realtimeSinceStartup - timer}");
                yield return new WaitForSecondsRealtime(1);
                yield return null;
            }
        }
    }
}
