/*
 * Condition that asks the user for a target. When one is found, it stores the target's transform
 * and its type, as an int, in shared variables; when none is found, it fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


namespace Undying
{
    [TaskCategory("AI")]
    public class BHC_FindTarget : BHC_Base
    {
        public SharedTransform targetTrans;
        public SharedInt targetType;

        public override TaskStatus OnUpdate()
        {
            //获取搜寻到的可攻击目标
            SearchTargetUser target = user.FindTarget();

            if (target == null)
            {
                return TaskStatus.Failure;
            }

            targetTrans.Value = target.GetTransform();
            // The enum is stored as its integer value so that other tasks can read it from a
            // SharedInt.
            targetType.Value = (int)target.GetSearchTargetUserType;

            return TaskStatus.Success;
        }
    }
}
