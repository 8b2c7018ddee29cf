/*
 * Two actions that both fire the event-bus event named by a string constant and succeed on the
 * same tick. An empty name makes either one fail without firing anything.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityAtomsCustom;
using Undying.EventBus;

namespace Undying
{
    [TaskCategory("Undying/Story")]
    public class EventBusTrigger : Action
    {
        public StringConstant trigger;

        public override TaskStatus OnUpdate()
        {
            if (string.IsNullOrEmpty(trigger.Value))
            {
                return TaskStatus.Failure;
            }

            EventBusSystem.Instance.Trigger(trigger.Value);
            return TaskStatus.Success;
        }
    }

    /// <summary>
    /// Follows the same steps as EventBusTrigger and sits under the same task category.
    /// </summary>
    [TaskCategory("Undying/Story")]
    public class Trigger : Action
    {
        public StringConstant trigger;

        public override TaskStatus OnUpdate()
        {
            if (string.IsNullOrEmpty(trigger.Value))
            {
                return TaskStatus.Failure;
            }

            EventBusSystem.Instance.Trigger(trigger.Value);
            return TaskStatus.Success;
        }
    }
}
