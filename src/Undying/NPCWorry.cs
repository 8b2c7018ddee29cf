/*
 * Action that starts the NPC's worry state on start and returns Running on every update. The worry
 * state ends in OnEnd when the tree stops the task.
 */
using System.Diagnostics;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Undying
{
    public class NPCWorry : Action
    {
        private NPCController _npcController;

        public override void OnStart()
        {
            _npcController = GetComponent<NPCController>();
            _npcController.StartWorry();
        }

        /// <summary>
        /// The task cannot succeed or fail on its own, so its parent must interrupt it.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Running;
        }
        
        public override void OnEnd()
        {
            _npcController.EndWorry();
        }
    }
}
