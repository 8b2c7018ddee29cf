/*
 * Task that always stays Running and, each tick, watches for enemies in one of three modes: job,
 * attack or escape. In job mode it searches within 6.5, takes the closest enemy and tries
 * NPCUtils.CheckEscape, then CheckAttack. Attack and escape modes keep a flag for whether a target
 * is near, rescanning at 6.0 or 2.5. They use _timerForTargetExist, paused or restarted with 3.5,
 * around changes to that flag. It derives from BHAN_Base and acts only through side effects.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHCN_CheckNPCState : BHAN_Base
    {
        public enum NPCStateType
        {
            AI_Job,
            AI_Attack,
            AI_Escape
        }

        public NPCStateType _stateType;

        public bool _escapeDisappearFlag;
        public float _escapeDisappearTime;

        /// <summary>
        /// Restarted with 3.5 on the first tick after a pause, and paused again whenever a scan
        /// changes the flag.
        /// </summary>
        STimer _timerForTargetExist = new STimer();
        /// <summary>
        /// Gates scans while the flag is in its starting state (attack target present, no escape
        /// enemy); it is restarted only in OnStart.
        /// </summary>
        STimer _timerForCheckTargetInterval = new STimer(0.5f);
        /// <summary>
        /// Started only in OnStart, and only when _escapeDisappearFlag is set, using
        /// _escapeDisappearTime.
        /// </summary>
        STimer _timerForEscape = new STimer();
        private Transform _debugCube;

        bool _attackTargetExist = true;
        bool _escapeEnemyExist = false;

        /// <summary>
        /// Resets flags and timers, so each run starts with the attack target assumed present and
        /// no escape enemy known.
        /// </summary>
        public override void OnStart()
        {
            _timerForTargetExist.pause = true;
            _timerForCheckTargetInterval.Restart();
            _attackTargetExist = true;
            _escapeEnemyExist = false;
            if (_escapeDisappearFlag)
            {
                _timerForEscape.Restart(_escapeDisappearTime);
            }
        }

        /// <summary>
        /// Excludes from the enemy search any collider whose transform is the NPC's parent.
        /// </summary>
        bool cond_enemy_filter(Collider c)
        {
            if (c.transform == user.transform.parent)
            {
                return false;
            }
            return true;
        }

        public override TaskStatus OnUpdate()
        {
            switch (_stateType)
            {
                case NPCStateType.AI_Job:
                    update_job();
                    break;

                case NPCStateType.AI_Escape:

                    update_escape();
                    break;
                case NPCStateType.AI_Attack:
                    update_attack();
                    break;
            }

            return TaskStatus.Running;
        }
        void update_job()
        {
            // With no enemy within 6.5 there is nothing to do this tick.
            if (!AIHelper.FindEnemyCondition(user.gameObject, 6.5f, cond_enemy_filter))
            {
                return;
            }
            // Escape is tried first on the closest result; attack is checked only when CheckEscape
            // returns false.
            var enemyTrs = AIHelper.GetClosest(user.transform, AIHelper.GetResults());
            if (NPCUtils.CheckEscape(user, enemyTrs))
            {
                return;
            }
            if (NPCUtils.CheckAttack(user, enemyTrs))
            {
                return;
            }
        }

        void update_escape()
        {
            // When an escape enemy is already known, the first tick restarts the 3.5 timer and
            // returns, and later ticks rescan at 2.5.
            if (_escapeEnemyExist)
            {
                if (_timerForTargetExist.pause)
                {
                    _timerForTargetExist.Restart(3.5f);
                    return;
                }
                else if (_timerForTargetExist.overTime)
                {
                    global::SLog.Print("逃跑警报解除");

                }
                var escapeEnemyTrs = NPCUtils.CheckAnyTarget(user, 2.5f);
                if (escapeEnemyTrs != null)
                {
                    _escapeEnemyExist = true;
                    _timerForTargetExist.pause = true;
                }
            }
            else
            {
                // Before any alert, a scan within 2.5 runs only when the interval timer reports
                // overTime.
                if (_timerForCheckTargetInterval.overTime)
                {
                    var escapeEnemyTrs = NPCUtils.CheckAnyTarget(user, 2.5f);
                    if (escapeEnemyTrs != null)
                    {
                        _escapeEnemyExist = true;
                        _timerForTargetExist.pause = true;
                    }
                }
            }
        }

        void update_attack()
        {
            // When the target has been lost, the first tick restarts the 3.5 timer, and each later
            // tick rescans at 6.0 until a target reappears.
            if (!_attackTargetExist)
            {
                if (_timerForTargetExist.pause)
                {
                    _timerForTargetExist.Restart(3.5f);
                    return;
                }
                else if (_timerForTargetExist.overTime)
                {
                    global::SLog.Print("攻击状态");
                }

                var enemyTrs = NPCUtils.CheckAnyTarget(user, 6.0f);
                if (enemyTrs != null)
                {
                    _attackTargetExist = true;
                    _timerForTargetExist.pause = true;
                    // A regained target is passed to CheckEscape, and its result is not used here.
                    NPCUtils.CheckEscape(user, enemyTrs);
                }
            }
            else
            {
                // Target present: losing it flips the flag and pauses the timer, so the next tick
                // takes the branch above and starts the 3.5 countdown.
                if (_timerForCheckTargetInterval.overTime)
                {
                    var enemyTrs = NPCUtils.CheckAnyTarget(user, 6.0f);
                    if (enemyTrs == null)
                    {
                        _attackTargetExist = false;
                        _timerForTargetExist.pause = true;
                    }
                    else
                    {
                        NPCUtils.CheckEscape(user, enemyTrs);
                    }
                }
            }
        }
    }
}
