/*
 * Condition that succeeds when the shared target transform carries an ICharacter component.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    [TaskDescription("检测目标是否为指定类型")]
    public class BHC_CheckTargetType : BHC_Base
    {
        public SharedTransform _targetTrans;

        public override TaskStatus OnUpdate()
        {
            Transform target = _targetTrans.Value;
            // An empty shared target fails.
            if (target == null)
            {
                return TaskStatus.Failure;
            }
            //判断Character
            ICharacter targetCharacter = target.GetComponent<ICharacter>();
            // GetComponent looks only on the target's own GameObject, so a character component on
            // a parent or a child does not count.
            if (targetCharacter != null)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
