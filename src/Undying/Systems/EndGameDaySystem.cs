/*
 * Decides when the game ending plays. In sleep mode, the ending is started from GameOverService's
 * sleep callback once the current day reaches endGameDay. Otherwise, each frame after the save has
 * loaded, it compares total game seconds with endGameDay whole days. Either path queues a
 * performance on PerformanceSystem that records the ending type, hides the HUD, drops all sound
 * and spawns the ending video prefab. That prefab is destroyed on unload.
 */
using System;
using Undying.GameCharacter.Performance;
using SF;
using Undying.GameSystem;
using Undying.Service;
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace  Undying.Systems{
    /// <summary>
    /// 结局系统
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/EndGameDaySystem")]
    public class EndGameDaySystem : GameSystemBase
    {
        [SerializeField] private int endGameDay = 10; //按照时间
        [SerializeField] private string EA_EndGamePage = "Tutorial_GameEnding_45";
        [SerializeField] bool _useSleepEnd = true;
        private GameObject endGame;//结局的动画
        /// <summary>
        /// For example, 10 days gives 10 * 24 * 3600 = 864000 seconds.
        /// </summary>
        private float endGameTotalTime => endGameDay * 24 * 3600;
        private bool startCounting = false;//抵达第十天触发结束
        private bool reachTime = false;
        private EndGameType _currentEndGameType;
        
        public EndGameType GetEndGameType()
        {
            return _currentEndGameType;
        }

        #region GameInputSystemBase

        protected override void OnLoad()
        {
            startCounting = true;
            GameOverService.EndingGameSleepImpl = EndGameSleep;
            GameOverService.TriggerEndGameImpl = TriggerEndGame;
            GameOverService.GetEndGameTypeImpl = GetEndGameType;
        }

        protected override void OnUnload()
        {
            startCounting = false;
            if (endGame != null)
            {
                GameObject.Destroy(endGame);
            }
        }

        #endregion

        #region GameInputSystemBase

        protected override void OnUpdate()
        {
            // In sleep mode the time check is skipped entirely, and only EndGameSleep can start
            // the ending.
            if (_useSleepEnd)
            {
                return;
            }
            // 如果存档还没有被载入
            if (!Service.SaveService.SaveLoaded) {
                return;
            }
            //开始计时 和 时间到了
            if (startCounting && TimeService.GetGameTotalSeconds() >= endGameTotalTime)
            {
                // The flag is cleared before triggering, so the time-based ending is queued only
                // once per load.
                startCounting = false;
                TriggerEndGame();
            }
        }

        #endregion


        void TriggerEndGame(EndGameType type = EndGameType.Bad)
        {
            var performance = new CustomPerformance(() => EndGame(type), () => false, null, null);
            // Without a PerformanceSystem instance the performance is built but never queued, so
            // no ending plays.
            if (PerformanceSystem.Instance != null)
            {
                PerformanceSystem.Instance.AddPerformanceToQueue(performance);
            }
        }

        /// <summary>
        /// 开始触发播放结局的动画
        /// </summary>
        private void EndGame(EndGameType endGameType = EndGameType.Bad)
        {
            // Stored first so that GetEndGameType, through GameOverService, reports the ending
            // that is playing.
            _currentEndGameType = endGameType;

            GameUI.Instance.HideHUD();
            
            Service.SoundService.DropAllSound();

            var asset =
                SF.PureSingleton<SAssetsManager>.Instance
                    .LoadAsset<GameObject>("Assets/_GameAssets/video/EndGame512.prefab").WaitForCompletion();
            endGame = GameObject.Instantiate(asset);
        }
        

        private bool EndGameSleep()
        {
            if (!_useSleepEnd)
            {
                return false;
            }
            
            // True as soon as the day index reaches endGameDay, so every later sleep also reports
            // that the ending started.
            if (TimeService.GetCurrentDay() >= endGameDay)//第十一天
            {
                TriggerEndGame();
                return true;
            }

            return false;
        }
        
        
        private void EndingDialog()
        {
            Service.SoundService.DropAllSound();
            GameUI.Instance.Dialog.HideAll(); 

            // The tutorial dialog receives this callback with the ending page and calls it to
            // start the default ending.
            Action action = () =>
            {
                EndGame();
            };

            var dialog = GameUI.Instance.Dialog.Show("Dialog_Tutorial");
            dialog.SendData(EA_EndGamePage, action);
        }
    }
}
