/*
 * An action that reports failure on every update and does nothing else.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_Fail : Action
    {
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Failure;
        }
    }
}
