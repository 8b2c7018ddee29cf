/*
 * Stuns a target by calling state transition 6 on its EnemyController; a target without that
 * component is ignored.
 */
using UnityEngine;

namespace Undying
{
    public class StunHandler : StunHandlerBase
    {
        public override void StunTarget(GameObject target)
        {
            if (target.TryGetComponent<EnemyController>(out var enemyController))
            {
                enemyController.CallStateTrans(6);
            }
        }
    }
}
