/*
 * Marks the game as in a dream while loaded: OnLoad publishes Instance, hands CheckIsDreaming to
 * LevelService, waits for GameRuntime, then starts SystemManager, sets inDream and fires
 * InDreamStateChanged. Each update keeps the HUD hidden, and unloading shows it again and clears
 * the flag.
 */
using UnityEngine;
using Undying.GameSystem;
using Undying.Service;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/DreamSystem")]
    public class DreamSystem : GameSystemBase
    {
        public static DreamSystem Instance;

        [SerializeField] UnityAtoms.BaseAtoms.BoolReference inDream;

        protected override async void OnLoad()
        {
            Instance = this;
            RegisterServiceImpl();

            // Nothing after this loop runs until a GameRuntime exists; each pass yields and then
            // checks again.
            while (GameRuntime.Instance == null)
            {
                await Task.Yield();
            }

            SystemManager.StartRunning();
            inDream.Value = true;

            
            EventService.Trigger("InDreamStateChanged");
        }

        private void RegisterServiceImpl()
        {
            LevelService.CheckInDreamImpl = CheckIsDreaming;
        }

        protected override void OnUpdate()
        {
            GameUI.Instance.HideHUD();
        }

        protected override void OnUnload()
        {
            Instance = null;
            GameUI.Instance?.ShowHUD();
            inDream.Value = false;
        }

        /// <summary>
        /// True only while an instance is set and its base class reports it as loaded.
        /// </summary>
        public static bool CheckIsDreaming()
        {
            if (Instance == null)
            {
                return false;
            }
            
            return Instance.loaded;
        }
    }
}
