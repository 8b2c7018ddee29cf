/*
 * Conditional that succeeds when an enemy is found within _checkRange of the NPC, ignoring the
 * NPC's parent transform, and fails otherwise; Success means the area is unsafe.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SF;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHCN_CheckSafeAreaUnsafe : BHCN_Base
    {
        public SharedFloat _checkRange = 2.5f;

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
            if(AIHelper.FindEnemyCondition(user.gameObject, _checkRange.Value, cond_enemy_filter))
                return TaskStatus.Success;

            return TaskStatus.Failure;
        }
    }
}
