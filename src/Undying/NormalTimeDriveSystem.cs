/*
 * Advances the world clock from real time while the state is GAMING. Steps are skipped during the
 * take-care-partner state or while the current level pauses game time. Each whole tick increments
 * GameWorldBase.timeTick and is reported to SystemManager and GameTimeLoopHelper, with the
 * per-sixty updates run whenever timeTick reaches a multiple of 60. It also installs
 * TimeService.PassTimeSeconds, which applies many ticks at once with GameTimeSystem's passing mark
 * set. Each frame it runs two setting-gated end checks.
 */
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Time/NormalTimeDriveSystem")]
    public class NormalTimeDriveSystem : GameSystemBase
    {
        [SerializeField] private GameTimeSystem gameTimeSystem;
        [SerializeField] private GameSetting gameSetting;

        private float _deltaSum = 0;


        private float _gameSecondsPerRealtimeSecond;

        /// <summary>
        /// Day number used by CheckOverTimeForKOL.
        /// </summary>
        [SerializeField]
        private float endDay;

        protected override void OnLoad()
        {
            _deltaSum = 0;

            this.RegisterServiceImpl();
        }

        protected override void OnStartRunning()
        {
            // Same ratio as the dungeon driver: with PerDayMin 24 and a scale of 1, 1440 / 24 = 60
            // game seconds per real second.
            _gameSecondsPerRealtimeSecond = 24 * 60 /
                                            (gameSetting.PerDayMin * DifficultyService.GetDayRealTimeScale());
        }




        protected override void OnFixedUpdate()
        {
            if (GameStateService.CurrentGameState == GameState.GAMING)
            {
                if (TakeCarePartnerSystem.CheckInTakeCarePartnerState())
                {
                    return;
                }
                
                if (LevelBase.Instance.PauseGameTime)
                {
                    return;
                }

                float currentDeltaTime = _gameSecondsPerRealtimeSecond * Time.fixedDeltaTime;
                _deltaSum += currentDeltaTime;

                this.UpdateTime();
            }
        }

        protected override void OnUpdate()
        {
            if (GameStateService.CurrentGameState == GameState.GAMING)
            {
                BELNEZACountDown();
                CheckOverTimeForKOL();
            }
        }

        private void RegisterServiceImpl()
        {
            TimeService.PassTimeSecondsImpl = this.PassTimeSeconds;
        }

        private void BELNEZACountDown()
        {
            if (!SingletonData.GameSetting.isBELNEZA)
                return;
            if (GameWorldBase.Instance.BELNEZACountDownTime > 0)
            {
                // Counts down in unscaled real time, so changes to Time.timeScale do not affect
                // it.
                GameWorldBase.Instance.BELNEZACountDownTime -= Time.unscaledDeltaTime;
                return;
            }

            if (GameWorldBase.Instance.BELNEZACountDownTime <= 0)
            {
                GameUI.Instance.Dialog.HideAll();
                GameUI.Instance.Dialog.Show("Screen_EndForBELNEZA").SendData();
            }
        }

        private void UpdateTime()
        {
            if (_deltaSum > 1f)
            {
                // Truncates: a sum of 2.7 gives 2 ticks and carries 0.7; a sum of exactly 1.0
                // waits, because the test is > 1.
                uint ticks = (uint)_deltaSum;
                _deltaSum -= ticks;

                this.UpdateTimeTicks(ticks);
            }
        }

        /// <summary>
        /// Adds whole ticks to the carried sum; they are applied by UpdateTime on a later fixed
        /// step that passes the state checks.
        /// </summary>
        public void AddDeltaTick(int ticks)
        {
            _deltaSum += ticks;
        }
        private void UpdateTimeTicks(uint ticks)
        {
            SystemManager.UpdateTicks((int)ticks);
            GameTimeLoopHelper.UpdateTicks(ticks);

            for (int i = 0; i < ticks; i++)
            {
                GameWorldBase.Instance.timeTick++;

                // Tests the world total rather than a local counter, so the per-sixty updates stay
                // on multiples of 60 game seconds even after a bulk pass.
                if (GameWorldBase.Instance.timeTick % 60 == 0)
                {
                    SystemManager.UpdatePerSixtyTicks();
                    GameTimeLoopHelper.UpdateSixtyTicks();
                }
            }
        }

        private void PassTimeSeconds(uint seconds)
        {
            // While the mark is set, TimeService's passing-time check reports true for everything
            // the ticks trigger; the mark is cleared afterwards.
            gameTimeSystem.SetPassingTimeMark(true);

            this.UpdateTimeTicks(seconds);

            gameTimeSystem.SetPassingTimeMark(false);
        }

        private void CheckOverTimeForKOL()
        {
            if (!gameSetting.isKOL)
                return;
            bool end = false;
            // Threshold in game seconds: with endDay 3, 2*86400 + 1*3600 = 176400.
            if (TimeService.GetGameTotalSeconds() > (endDay-1) * 86400 + (endDay-2) * 3600)
            {
                end = true;
            }

            // The end screen also appears while this task is still in the notAccepted state.
            if (StorylineService.GetTaskState("QuestID_RVparkQuest_NoahQuestFirst", "TaskID_NPCTalk_FirstTalkNoah") ==
                QuestState.notAccepted)
            {
                end = true;
            }

            if (end)
            {
                UIService.ShowEndForKOL();
            }
        }
    }
}
