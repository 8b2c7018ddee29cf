/*
 * Holds a group of game systems that loads and starts only when the current game world matches the
 * configured mode. Loading and starting each wait, one frame at a time, until the save is loaded,
 * then check the type of `GameWorldBase.Instance` before calling the base method. A successful
 * load publishes this group through the static `Instance`. Unloading cancels any waits still
 * pending.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying.GameSystem
{
    [CreateAssetMenu(menuName = "Undying/Systems/SpecifiedModeSystemGroup")]
    public class SpecifiedModeSystemGroup : SystemGroup
    {
        /// <summary>
        /// Set only after a mode-matched load, and cleared on unload only while it still points to
        /// this group.
        /// </summary>
        public static SpecifiedModeSystemGroup Instance = null;
        /// <summary>
        /// Any value other than `Story` or `Endless` leaves `valid` false, so the group never loads
        /// or starts.
        /// </summary>
        [SerializeField] private GameModeType gameMode;

        /// <summary>
        /// Shared by the load and start waits; `OnUnload` cancels it to stop any wait still
        /// polling.
        /// </summary>
        private CancellationTokenSource _tokenSource;


        protected override void OnLoad()
        {
            _tokenSource = new CancellationTokenSource();
            LoadAsync(_tokenSource.Token).Forget();
        }
        private async UniTaskVoid LoadAsync(CancellationToken token)
        {
            LogService.Log("Waiting Save Loaded...", LogLabelType.Game);
            // Cancellation is checked only inside this loop, not after the save is loaded.
            while (!SaveService.SaveLoaded)
            {
                token.ThrowIfCancellationRequested();
                await UniTask.Yield();
            }
            bool valid = false;
            switch (gameMode)
            {
                case GameModeType.Story:
                    valid = GameWorldBase.Instance is Undying.World.StoryModeGameWorld;
                    break;
                case GameModeType.Endless:
                    valid = GameWorldBase.Instance is Undying.World.EndlessModeGameWorld;
                    break;
            }
            if (valid)
            {
                base.OnLoad();
                LogService.Log("SpecifiedModeSystemGroup设置为:" + base.Name,LogLabelType.Game);
                Instance = this;
            }
        }
        protected override void OnStartRunning()
        {
            // A new source replaces one that unload cancelled, so the group can run again after
            // being unloaded.
            if (_tokenSource == null || _tokenSource.IsCancellationRequested)
                _tokenSource = new CancellationTokenSource();
            StartRunningAsync(_tokenSource.Token).Forget();
        }
        private async UniTaskVoid StartRunningAsync(CancellationToken token)
        {
            LogService.Log("Waiting Save Loaded...", LogLabelType.Game);
            while (!SaveService.SaveLoaded)
            {
                token.ThrowIfCancellationRequested();
                await UniTask.Yield();
            }
            bool valid = false;
            switch (gameMode)
            {
                case GameModeType.Story:
                    valid = GameWorldBase.Instance is Undying.World.StoryModeGameWorld;
                    break;
                case GameModeType.Endless:
                    valid = GameWorldBase.Instance is Undying.World.EndlessModeGameWorld;
                    break;
            }
            if (valid)
            {
                base.OnStartRunning();
            }
        }

        protected override void OnUnload()
        {
            // The base unload is skipped unless the base load has run.
            if (loaded)
            {
                base.OnUnload();
                if (Instance == this)
                {
                    Instance = null;
                }
            }
            _tokenSource?.Cancel();
        }


    }
}
