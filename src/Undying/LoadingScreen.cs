/*
 * Drives the full-screen loading flow for level changes, and Awake installs two handlers into
 * LoadingScreenService so its static entry points call this component. Each handler sets the game
 * state to Loading, fades to dark, switches to Pause and waits an unscaled delay. It then shows
 * this panel with a tip, loads the level's scenes through the Preloader queue, hides the panel and
 * activates the level scene. When a LevelBase exists it waits for a playable game state, then
 * fades back in. MessageToShow is a static one-shot override for the tip text, and every wait
 * shares GlobalRuntime.Token, so cancelling it aborts the sequence with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

using UnityEngine.SceneManagement;
using Undying.UI;
using UnityEngine.AddressableAssets;

namespace Undying
{
    public class LoadingScreen : MonoBehaviour
    {
        private struct TravelMoveInfo
        {
            public bool _moving;
            public float _moveProgress;
            public bool _moveProgressOverHalf;
            public bool? _playerConfirmResult;
        }
        [SerializeField] private GameObject travelRoot;
        [SerializeField] private LoadingTipGroup[] tips;
        [SerializeField] private Text[] text_tips;
        [SerializeField]
        private LevelMapData levelMapData;
        private TravelMoveInfo _travelMoveInfo;
        private int _scenesNeedingRetetrahedralization;

        public static string MessageToShow;

        private void Awake()
        {
            // The assignment overwrites any earlier handlers, so the most recently awoken
            // LoadingScreen receives every request.
            RegisterServiceImpl();
            Reset();
        }

        private void RegisterServiceImpl()
        {
            LoadingScreenService.EnterLoadingLocationTravelImpl = EnterLoadingLocationTravel;
            LoadingScreenService.EnterLoadingSwitchLevelImpl = EnterLoadingSwitchLevel;
        }

        /// <summary>
        /// 设置<see cref="LoadingScreenService.EnterLoadingLocationTravelImpl"/>
        /// </summary>
        private async void EnterLoadingLocationTravel(string fromLevelId, string toLevelId, float delay)
        {
            // As async void, any exception or cancellation in this sequence cannot be awaited or
            // caught by the service caller.
            GameStateService.ChangeGameState(GameState.Loading);
            await ScreenTranslation.Instance.TranslateToDarkAsync(true, GlobalRuntime.Token);
            GameStateService.ChangeGameState(GameState.Pause);
            // Unscaled delta time keeps the delay independent of Time.timeScale.
            await UniTask.Delay(TimeSpan.FromSeconds(delay), DelayType.UnscaledDeltaTime, PlayerLoopTiming.TimeUpdate, GlobalRuntime.Token);
            Show();
            await Preloader.Instance.UnlockScenesAsync(GlobalRuntime.Token);
            // The returned array always ends with the level scene, which is the one activated
            // below.
            var tasks = await LoadScenesAsync(toLevelId);
            Close();
            // Only the last task, the level scene, is activated here and made the active scene.
            await ActivateLevelAsync(tasks.Last(), GlobalRuntime.Token);
            // Without a LevelBase there is no state to wait for, so the fade-out follows at once.
            if (LevelBase.Instance != null)
            {
                await WaitGameStateAsync(GlobalRuntime.Token);
            }
            
            await ScreenTranslation.Instance.TranslationExitDarkAsync(GlobalRuntime.Token);
        }

        private async void EnterLoadingSwitchLevel(string levelId, float delay)
        {
            GameStateService.ChangeGameState(GameState.Loading);
            await ScreenTranslation.Instance.TranslateToDarkAsync(true, GlobalRuntime.Token);
            GameStateService.ChangeGameState(GameState.Pause);
            await UniTask.Delay(TimeSpan.FromSeconds(delay), DelayType.UnscaledDeltaTime, PlayerLoopTiming.TimeUpdate, GlobalRuntime.Token);
            Show();
            // Yielding one frame after Show gives the panel a frame to update before scene
            // unlocking starts.
            await UniTask.Yield();
            await Preloader.Instance.UnlockScenesAsync(GlobalRuntime.Token);
            var tasks = await LoadScenesAsync(levelId);
            Close();
            await ActivateLevelAsync(tasks.Last(), GlobalRuntime.Token);
            if (LevelBase.Instance != null)
            {
                await WaitGameStateAsync(GlobalRuntime.Token);
            }
            // Unlike the travel handler, cancellation is checked once more before the fade-out.
            GlobalRuntime.Token.ThrowIfCancellationRequested();
            await ScreenTranslation.Instance.TranslationExitDarkAsync(GlobalRuntime.Token);
        }

        private IEnumerable<LoadSceneAsyncTask> GetLoadLevelSceneTasks(string levelId)
        {
            // A null id falls back to a fixed default level.
            if (levelId == null)
            {
                levelId = "AnLing_House_L1";
            }

            // Removes every "Level_" occurrence, e.g. "Level_Farm_01" becomes "Farm_01", the form
            // used for the levelMapData lookups and the fallback path.
            levelId = levelId.Replace("Level_", string.Empty);
            var levelSceneAssetReference = levelMapData.GetLevelSceneAssetReferenceInstanced(levelId);
            var mapSceneAssetReference = levelMapData.GetMapSceneAssetReferenceInstanced(levelId);

            // With no configured level reference the scene is loaded by path convention and no map
            // scene is added, e.g. id "Farm_01" gives the path ending in Level_Farm_01.unity.
            if (levelSceneAssetReference == null)
            {
                var path = $"Assets/_GameAssets/scenes/dglevels/Level_{levelId}.unity";
                yield return new LoadSceneAsyncTask(path, levelId);
            }
            else
            {
                //先加载地图场景
                if (mapSceneAssetReference != null)
                {
                    // Map first, level last: callers take the final task as the level scene.
                    yield return new LoadSceneAsyncTask(mapSceneAssetReference, $"Map Of {levelId}", true);
                }

                //再加载关卡场景
                yield return new LoadSceneAsyncTask(levelSceneAssetReference, levelId);
            }
        }

        /// <summary>
        /// 移动到目标关卡
        /// </summary>
        /// <param name="levelId"></param>
        private async UniTask<LoadSceneAsyncTask[]> LoadScenesAsync(string levelId)
        {
            var builder = Preloader.StartBuildTaskQueue();
            // ToArray runs the iterator once, so the same task objects are queued and handed back
            // to the caller for activation.
            var tasks = GetLoadLevelSceneTasks(levelId).ToArray();
            foreach (var task in tasks)
            {
                builder.Apend(task);
            }

            var loadTasks = builder.Build();
            Preloader.Instance.PushTasks(loadTasks);

            //等待执行完成
            await UniTask.WaitUntil(() => Preloader.Instance.CheckAllTaskFinish(), PlayerLoopTiming.Update, GlobalRuntime.Token);
            await UniTask.Yield();
            return tasks;
        }

        private async UniTask ActiveScenesAsync(IEnumerable<LoadSceneAsyncTask> loadTasks,
            CancellationToken token)
        {
            // Activates the tasks in sequence, awaiting each before starting the next.
            foreach (var loadSceneAsyncTask in loadTasks)
            {
                await loadSceneAsyncTask.ActivateAsync(token);
            }
        }

        /// <summary>
        /// 激活关卡
        /// </summary>
        /// <param name="task"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async UniTask ActivateLevelAsync(LoadSceneAsyncTask task, CancellationToken token)
        {       
            Debug.Log($"[LoadingScreen] WaitLevelAwakeAsync");
            await task.ActivateAsync(token);
            // Activation is awaited first so the scene is loaded when it is made the active scene.
            SceneManager.SetActiveScene(task.SceneInstance.Scene);
            Debug.Log($"[LoadingScreen] WaitLevelAwakeAsync Done");
        }

        private static async Task WaitGameStateAsync(CancellationToken token)
        {
            bool shouldExit;
            // Polls every frame until the state is Level, CutScene or ChoseLocation; any other
            // state keeps waiting, and cancellation throws at the top of each pass.
            do
            {
                token.ThrowIfCancellationRequested();
                var gameState = GameStateService.CurrentGameState;
                shouldExit = false;
                switch (gameState)
                {
                    case GameState.Level:
                        shouldExit = true;
                        break;
                    case GameState.CutScene:
                        shouldExit = true;
                        break;
                    case GameState.ChoseLocation:
                        shouldExit = true;
                        break;
                }

                if (!shouldExit)
                {
                    await UniTask.Yield();
                }
            } while (!shouldExit);
        }

        private void Show()
        {
            Reset();
            gameObject.SetActive(true);
            // A pending MessageToShow takes precedence over tips and is cleared so it is shown
            // only once.
            if (!string.IsNullOrEmpty(MessageToShow))
            {
                InitInfo(MessageToShow);
                MessageToShow = null;
                return;
            }

            string chooseTips = null;
            var currentDay = TimeService.GetCurrentDay();
            // The first group whose day range contains the current day wins, both ends inclusive;
            // e.g. range (1,5) matches days 1 to 5. Integer Random.Range excludes its max, so any
            // key index can be drawn.
            foreach (var tipInfo in tips)
            {
                if (tipInfo.dayRange.x <= currentDay && currentDay <= tipInfo.dayRange.y)
                {
                    chooseTips = LanguageService.GetTranslation(
                        tipInfo.tipKeys[UnityEngine.Random.Range(0, tipInfo.tipKeys.Length)]);
                    break;
                }
            }

            // If no group matches, chooseTips stays null and InitInfo leaves both lines blank.
            InitInfo(chooseTips);
        }

        private void Close()
        {
            gameObject.SetActive(false);
        }

        private void Reset()
        {
            // Hides only the travel section; the panel's own active state is set by Show and
            // Close.
            travelRoot.gameObject.SetActive(false);
        }

        private void InitInfo(string contentFull)
        {
            // Both lines are cleared first so no old text remains, even for a null message.
            text_tips[0].text = string.Empty;
            text_tips[1].text = string.Empty;

            if (contentFull == null)
            {
                return;
            }

            // Splits on underscore: "Title_Body" fills both lines, text without "_" fills only the
            // first, and segments after the second are dropped.
            var cs = contentFull.Split('_');
            text_tips[0].text = cs[0];

            if (cs.Length > 1)
            {
                text_tips[1].text = cs[1];
            }
        }
    }
}
