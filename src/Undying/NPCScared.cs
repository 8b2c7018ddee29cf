/*
 * Action that puts the NPC into its scared state when it starts and keeps running until the tree
 * interrupts it. The scared state ends in OnEnd.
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
    public class NPCScared : Action
    {
        private NPCController _npcController;

        public override void OnStart()
        {
            _npcController = GetComponent<NPCController>();
            _npcController.StartBeScared();
        }

        /// <summary>
        /// The task never finishes on its own; only an abort or its parent ends it.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Running;
        }
        
        public override void OnEnd()
        {
            _npcController.EndBeScared();
        }
    }
}
