/*
 * Turns fixed-update real time into whole game ticks while the state is GAMING and the
 * take-care-partner state is not active. Fractions carry over in _deltaSum. Each whole tick is
 * reported to SystemManager and GameTimeLoopHelper, and every sixtieth tick counted in _localTicks
 * runs the serialized systems' per-sixty update. It never changes GameWorldBase's timeTick.
 */
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Time/DungeonTimeDriveSystem")]
    public class DungeonTimeDriveSystem : GameSystemBase
    {
        [SerializeField] private GameSystemBase[] systems;
        [SerializeField] private GameSetting gameSetting;

        private float _deltaSum = 0;
        /// <summary>
        /// Counts only the ticks this driver has produced since it was created; OnLoad does not
        /// reset it.
        /// </summary>
        private uint _localTicks = 0;

        private float _gameSecondsPerRealtimeSecond;

        protected override void OnLoad()
        {
            _deltaSum = 0;
        }

        protected override void OnStartRunning()
        {
            // Game minutes per day divided by real minutes per day: with PerDayMin 24 and a scale
            // of 1, 1440 / 24 = 60 game seconds per real second.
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

                float currentDeltaTime = _gameSecondsPerRealtimeSecond * Time.fixedDeltaTime;
                _deltaSum += currentDeltaTime;

                this.UpdateTime();
            }
        }

        private void UpdateTime()
        {
            if (_deltaSum > 1f)
            {
                // Truncates: a sum of 2.7 gives 2 ticks and leaves 0.7. The test is > 1, so a sum
                // of exactly 1.0 waits for the next step.
                uint ticks = (uint)_deltaSum;
                _deltaSum -= ticks;

                this.UpdateTimeTicks(ticks);
            }
        }

        private void UpdateTimeTicks(uint ticks)
        {
            SystemManager.UpdateTicks((int)ticks);
            GameTimeLoopHelper.UpdateTicks(ticks);

            for (int i = 0; i < ticks; i++)
            {
                _localTicks++;

                if (_localTicks % 60 == 0)
                {
                    foreach (GameSystemBase system in systems)
                    {
                        system.UpdatePerSixtyTicks();
                    }

                    GameTimeLoopHelper.UpdateSixtyTicks();
                }
            }
        }
    }
}
