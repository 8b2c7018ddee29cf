/*
 * Waits for a "UseFood" event that names the configured member and item. The handler is registered
 * in OnStart and removed in OnEnd, so it listens only while the task runs. OnUpdate stays Running
 * until a matching event sets usedTargetItem.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class BHC_CheckUseItem : BHC_Base
    {
        [SerializeField]
        private MemberType targetMember;
        [SerializeField]
        private string itemId;

        private bool usedTargetItem;

        public override void OnStart()
        {
            EventService.Register("UseFood", OnUseItemEvent);
            // Reset on every start so that an event from an earlier run cannot complete this one.
            usedTargetItem = false;
        }

        public override TaskStatus OnUpdate()
        {
            if (usedTargetItem)
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            EventService.UnRegister("UseFood", OnUseItemEvent);
        }


        void OnUseItemEvent(object[] args)
        {
            // The first argument is compared with the enum name of targetMember and the second
            // with itemId. An argument that is not a string becomes null through as.
            string memberStr = args[0] as string;
            string useItemId = args[1] as string;
            Debug.Log(memberStr + " use " + useItemId);
            if (memberStr == targetMember.ToString() && useItemId == itemId)
            {
                usedTargetItem = true;
            }
        }
    }
}
