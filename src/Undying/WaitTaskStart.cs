/*
 * Conditional that waits for the TaskStart event on its owning behavior tree. OnStart clears the
 * flag and registers a handler that sets it. Updates keep running until the event arrives, then
 * succeed. OnEnd unregisters the handler only when the event was received, and clears the flag
 * before the next start.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityAtomsCustom;
using Undying.EventBus;
using UnityEngine;

namespace Undying
{
    public class WaitTaskStart : Conditional
    {
     private string eventName = "TaskStart";
     private bool eventReceived;
     private bool registered;

     public override void OnStart()
        {
            eventReceived = false;

            base.Owner.RegisterEvent(eventName, ReceivedEvent);
            
            registered = true;
        }

        public override TaskStatus OnUpdate()
        {
            if (!eventReceived)
            {
                return TaskStatus.Running; 
            }
            else
            {
                return TaskStatus.Success;
            }
        }

        public override void OnEnd()
        {
            if (eventReceived)
            {
                base.Owner.UnregisterEvent(eventName, ReceivedEvent);
                registered = false;
            }
            eventReceived = false;
        }

        private void ReceivedEvent()
        {
            eventReceived = true;
        }
    }
}
