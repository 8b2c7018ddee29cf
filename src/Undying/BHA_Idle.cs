/*
 * Keeps the user standing idle with path finding switched off. It alternates between two
 * sub-states: the base idle animation, and one randomly picked extra idle animation played to its
 * end. The extra animation starts after a random interval drawn from _randomInterval. Each update
 * adds the frame time to an idle counter mirrored into the character blackboard. The task succeeds
 * when the over-time check fires. OnEnd switches path finding back on and the obstacle off.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_Idle : BHA_PlayAnima
    {
        public string[] _extIdleAnimations;

        STimer _timerForReAnim = new STimer();
        public float _reanimateTime = 1;

        SRandTimer _timerForChangeAnim = new SRandTimer();
        public Vector2 _randomInterval;

        [SerializeField]
        UnityAtomsCustom.VoidEvent codyIdleSpecialAnimEvent = null;

        /// <summary>
        /// Seconds spent idle in this run, reset in OnStart and increased by user.DeltaTime on each
        /// running update.
        /// </summary>
        float _idleTime = 0;

        /// <summary>
        /// Selects the branch in update_sub_state; only the two constants below are used.
        /// </summary>
        int _subState = 0;
        const int SubState_Idle = 0;
        const int SubState_ExtIdle = 1;


        public override void OnAwake()
        {
            if (string.IsNullOrEmpty(_animaName))
            {
                _animaName = "idle";
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            // Path settings come from move data 0, then path finding is disabled so the user stays
            // in place.
            var data = user.GetMoveData(0);
            user.Locomotion.SetPathFind(data[0], data[1], data[2]);
            user.Locomotion.SetPathFindEnable(false);

            _timerForReAnim.Restart(_reanimateTime);
            InitOverTime();

            enter_idle();

            _idleTime = 0;

        }

        void enter_idle()
        {
            _subState = SubState_Idle;

            _timerForChangeAnim.SetIntervalRangeMinMax(_randomInterval.x, _randomInterval.y);
            _timerForChangeAnim.Restart();

            PlayAnima(_animaName, 0.15f); // 为了避免出现切入异常，还是交叉过渡比较稳妥
        }

        void enter_ext_idle()
        {
            _subState = SubState_ExtIdle;

            if (_extIdleAnimations == null || _extIdleAnimations.Length == 0)
            {
                // With no extra idle animations it drops straight back to idle, without playing
                // anything or restarting the change timer.
                _subState = SubState_Idle;
                return;
            }

            PlayNormalSpecialIdle();
        }

        void update_sub_state()
        {
            switch (_subState)
            {
                case SubState_Idle:
                    {

                        // The base idle is re-crossfaded periodically; with _reanimateTime 1 that
                        // is about once a second in this sub-state.
                        if (_timerForReAnim.overTime)
                        {    
                            PlayAnima(_animaName, 0.15f);
                            _timerForReAnim.Restart(_reanimateTime);
                        }

                        if (_timerForChangeAnim.OverTime())
                        {
                            enter_ext_idle();
                        }
                    }
                    break;

                case SubState_ExtIdle:
                    {

                        // The extra animation runs one full play (normalized time 1.0), then
                        // enter_idle draws a new random interval and replays the base idle.
                        if( animaNormalizedTime >= 1.0f)
                        {
                            enter_idle();
                        }

                    }
                    break;
            }

        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            update_sub_state();
            

            // The over-time check comes before the idle time is added, so the finishing frame is
            // not counted.
            if (CheckOverTime())
            {
                return TaskStatus.Success;
            }

            _idleTime += user.DeltaTime;
            user.CharacterBlackboard._idleTime = _idleTime;

            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            user.Locomotion.SetObstacleEnable(false);
            user.Locomotion.SetPathFindEnable(true);
        }

        void PlayNormalSpecialIdle()
        {
            // Random.Range with int arguments excludes the upper bound, so the index always fits
            // the non-empty array.
            int index = Random.Range(0, _extIdleAnimations.Length);
            PlayAnimaDirect(_extIdleAnimations[index]);
        }
    }
}
