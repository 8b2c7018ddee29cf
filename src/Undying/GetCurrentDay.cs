/*
 * Writes the time service's current day into a shared int each time it runs and succeeds at once.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    public class GetCurrentDay : Action
    {
        public SharedInt result;
        public override TaskStatus OnUpdate()
        {
            this.result.Value = Undying.Service.TimeService.GetCurrentDay();
            return TaskStatus.Success;
        }
    }
}
