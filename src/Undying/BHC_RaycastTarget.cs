/*
 * Condition for line of sight from the user's parent to the shared target. A hit from
 * AIUtils.CheckRaycastEnemy succeeds at once. Otherwise the task succeeds unless obstacle
 * detection is on and CheckRaycastObstacle reports a block. A missing target fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    [TaskDescription("指定目标射线检测 ")]
    public class BHC_RaycastTarget : BHC_Base
    {
        public SharedTransform _in_targetTrans;
        [SerializeField] private bool obsticalDetect = false;

        public override TaskStatus OnUpdate()
        {
            Transform target = _in_targetTrans.Value;

            if (target == null)
            {
                return TaskStatus.Failure;
            }

            //射线检测聚合实体
            Vector3? targetPos = AIUtils.CheckRaycastEnemy(user.transform.parent, target.position);

            // A non-null position from the enemy ray counts as a direct hit.
            if (targetPos != null)
            {
                return TaskStatus.Success;
            }

            // With obstacle detection off, a missed enemy ray still succeeds.
            if(!obsticalDetect)
                return TaskStatus.Success;
            else
            {
                if(!AIUtils.CheckRaycastObstacle(user.transform.parent, target.position))
                    return TaskStatus.Success;
                else return TaskStatus.Failure;
            }
        }
    }
}
