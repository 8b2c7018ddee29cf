using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.Timeline;
using Object = System.Object;

namespace Undying
{
    public class CheckShouldLook : Conditional
    {
        private NPCController _npcController;

        public override void OnAwake()
        {
            _npcController = GetComponent<NPCController>();
        }

        /// <summary>
        /// The conditional is being updated. Return a task status of success or failure.
        /// </summary>
        /// <returns>Success or Failure</returns>
        public override TaskStatus OnUpdate()
        {
            if (_npcController == null)
            {
                return TaskStatus.Failure;
            }

            // Success exactly while the NPC has a look target, so the result follows that target
            // frame by frame.
            if (_npcController.LookTarget != null)
            {
                return TaskStatus.Success;
            }
            
            return TaskStatus.Failure;
        }
    }
}
