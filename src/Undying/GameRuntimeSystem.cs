/*
 * Turns on the GameRuntime object that lives in the singleton scene. OnLoad starts a background
 * wait that polls each frame until the singleton scene reports it is initialized. The wait then
 * activates the first root object carrying a GameRuntime component. OnUnload cancels a wait still
 * in progress and hides and forgets the runtime it found.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/GameRuntimeSystem")]
    public class GameRuntimeSystem : GameSystem.GameSystemBase
    {
        private CancellationTokenSource _tokenSource;
        private GameRuntime _gameRuntime;
        protected override void OnLoad()
        {
            _tokenSource = new CancellationTokenSource();
            WaitAndActiveGameRuntime(_tokenSource.Token).Forget();
        }

        /// <summary>
        /// Exits by throwing OperationCanceledException when the token is cancelled during the
        /// wait.
        /// </summary>
        private async UniTask WaitAndActiveGameRuntime(CancellationToken token)
        {
            while (!SingletonSceneService.CheckSingletonSceneInitialized())
            {
                token.ThrowIfCancellationRequested();
                await UniTask.Yield();
            }

            // The scene is found by the name SingletonScene, and only its root objects are
            // searched, so a GameRuntime placed on a child is not found.
            var singletonScene = SceneManager.GetSceneByName("SingletonScene");
            foreach (var go in singletonScene.GetRootGameObjects())
            {
                if (go.TryGetComponent(out GameRuntime gameRuntime))
                {
                    this._gameRuntime = gameRuntime;
                    break;
                }
            }

            if (this._gameRuntime != null)
            {
                Debug.Log("[GameRuntimeSystem] 激活GameRuntime");
                this._gameRuntime.gameObject.SetActive(true);
            }
            
        }
        /// <summary>
        /// If unload happens before the wait finishes, _gameRuntime is still null and only the
        /// cancellation takes effect.
        /// </summary>
        protected override void OnUnload()
        {
            _tokenSource?.Cancel();
            if (this._gameRuntime != null)
            {
                Debug.Log("[GameRuntimeSystem] 隐藏 GameRuntime");
                this._gameRuntime.gameObject.SetActive(false);
                this._gameRuntime = null;
            }
        }
    }
}
