/*
 * Action that writes the NPC's friendship type, cast to int, into a shared int on each update and
 * then succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using FMODUnity;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class GetFriendShipLevel : Action
    {
        public SharedInt friendShipLevel;
        
        /// <summary>
        /// Looked up once in OnAwake on the same GameObject; OnUpdate dereferences it without a
        /// check.
        /// </summary>
        private NPCController _npcController;

        public override void OnAwake()
        {
            _npcController = GetComponent<NPCController>();
        }

        /// <summary>
        /// Store the friendship level of the NPC.
        /// </summary>
        /// <returns>Success</returns>
        public override TaskStatus OnUpdate()
        {
            this.friendShipLevel.Value = (int)_npcController.FriendShipType;
            return TaskStatus.Success;
        }
    }
}
