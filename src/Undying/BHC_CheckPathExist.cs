/*
 * Condition that succeeds when the user has a path assigned and fails when user.Path is null.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHC_CheckPathExist : BHC_Base
    {        
        public override TaskStatus OnUpdate()
        {            
            if (user.Path == null)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
