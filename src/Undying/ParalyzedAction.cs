/*
 * Holds the enemy in its paralyzed state, with OnStart and OnEnd calling the controller's enter
 * and exit hooks. Each OnUpdate keeps Running while a ParalyzedBuff remains and feeds its
 * remaining fraction to the progress bar. It succeeds once the buff is gone.
 */
using Undying;
using Undying.Buff;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;

namespace Undying
{
    public class ParalyzedAction : BehaviorDesigner.Runtime.Tasks.Action
    {
        private IEnemyController _enemyController;
        
        public override void OnAwake()
        {
            _enemyController = gameObject.GetComponent<IEnemyController>();
        }

        public override void OnStart()
        {
            _enemyController.OnEnterParalyzed();
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            if (_enemyController == null)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            var hasParalyzedBuff = false;
            var buffRate = 0f;
            // A controller that is not a buff owner counts as having no buff, so the task succeeds
            // at once.
            if (_enemyController is ICharacterBuffOwner buffOwner)
            {
                foreach (var buff in buffOwner.Buffs)
                {
                    if (buff is ParalyzedBuff paralyzedBuff)
                    {
                        hasParalyzedBuff = true;
                        // Only the first ParalyzedBuff found is used: remainTime 1.5 of totalTime
                        // 3 gives 0.5. A totalTime of 0 produces infinity or NaN under float
                        // division rather than an exception.
                        buffRate = (float)paralyzedBuff.remainTime / (float)paralyzedBuff.totalTime;
                        break;
                    }
                }
            }
            
            if (!hasParalyzedBuff)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
            
            _enemyController.SetParalyzedProgressBarValue(buffRate);
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Running;
        }

        public override void OnEnd()
        {
            _enemyController.OnExitParalyzed();
        }
    }
}
