/*
 * Waits until the event bus fires the event named by a string constant. OnStart clears the flag
 * and registers a handler that sets it. Updates succeed once the flag is set and keep running
 * until then. OnEnd unregisters the same handler under the same name. A missing or empty name
 * skips registration and makes updates fail.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityAtomsCustom;
using Undying.EventBus;

namespace Undying
{
    [TaskCategory("Undying/Story")]
    public class WaitTrigger : Action
    {
        public StringConstant triggerTag;

        private bool triggered;

        public override void OnStart()
        {
            triggered = false;

            if (triggerTag != null && !string.IsNullOrEmpty(triggerTag.Value))
                EventBusSystem.Instance.Register(triggerTag.Value, OnTrigger);
        }

        public override TaskStatus OnUpdate()
        {
            if (triggerTag == null || string.IsNullOrEmpty(triggerTag.Value))
                return TaskStatus.Failure;

            if (triggered)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            if (triggerTag != null && !string.IsNullOrEmpty(triggerTag.Value))
                EventBusSystem.Instance.Unregister(triggerTag.Value, OnTrigger);
        }

        /// <summary>
        /// The event arguments are ignored; any firing of that name counts.
        /// </summary>
        private void OnTrigger(params object[] args)
        {
            triggered = true;
        }
    }
}
