/*
 * Action that fires the AlertZombieAnling event on the NPC the first time it updates, then
 * succeeds. Later updates of the same task instance succeed without firing again.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Undying
{
    public class SayAlertTalkToZombieAnling : Action
    {
        private NPCController _npcController;

        /// <summary>
        /// Never reset, so the event fires at most once per task instance.
        /// </summary>
        private bool _hasSay;

        public override void OnAwake()
        {
            _npcController = GetComponent<NPCController>();
        }

        public override TaskStatus OnUpdate()
        {
            if (_hasSay)
            {
                return TaskStatus.Success;
            }
            
            _npcController.TriggerEvent(NpcEvents.AlertZombieAnling);
            
            _hasSay = true;
            return TaskStatus.Success;
        }
    }
}
