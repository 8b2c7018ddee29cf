/*
 * Action that looks up the NPCController on its own object when it starts and returns Success on
 * each update.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class GetNPCReactionToZombieAnlingTalkGroup : Action
    {
        public ZombieAnlingResponseType responseType;

        public SharedTalkGroup result;

        private NPCController _npcController;

        /// <summary>
        /// OnStart runs each time the task begins, so this lookup repeats on every run of the task.
        /// </summary>
        public override void OnStart()
        {
            _npcController = GetComponent<NPCController>();
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
