/*
 * Writes the time service's current hour, cast to int, into a shared int and succeeds at once.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    public class GetCurrentHour : Action
    {
        public SharedInt result;
        public override TaskStatus OnUpdate()
        {
            this.result.Value = (int)Undying.Service.TimeService.GetCurrentHour();
            return TaskStatus.Success;
        }
    }
}
