/*
 * Condition that succeeds when the user, viewed as an IEnemyController, has a PickableItem, and
 * fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Enemy;

namespace Undying
{
    public class BHC_LookingGroundItem : BHC_Base
    {
        private IEnemyController enemyCtrl;

        public override void OnStart()
        {
            // The cast is taken once per start and reused by every update.
            enemyCtrl = user as IEnemyController;

        }

        public override TaskStatus OnUpdate()
        {
            if (enemyCtrl.PickableItem != null)
            {
                return TaskStatus.Success;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }
    }

}
