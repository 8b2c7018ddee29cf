/*
 * Writes the time service's current minutes, cast to int, into a shared int and succeeds on the
 * same tick.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    public class GetCurrentMinute : Action
    {
        public SharedInt result;
        public override TaskStatus OnUpdate()
        {
            this.result.Value = (int)Undying.Service.TimeService.GetCurrentMinutes();
            return TaskStatus.Success;
        }
    }
}
