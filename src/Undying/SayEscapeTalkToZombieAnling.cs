/*
 * Action that stops the NPC's timeline on every update but fires EscapeZombieAnling only on the
 * first; each update succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Undying
{
    public class SayEscapeTalkToZombieAnling : Action
    {
        private NPCController _npcController;

        private bool _hasSay;

        public override void OnAwake()
        {
            _npcController = GetComponent<NPCController>();
        }

        public override TaskStatus OnUpdate()
        {
            // StopTimeline runs before the once-only check, so it repeats even after the event has
            // fired.
            _npcController.StopTimeline();
            if (_hasSay)
            {
                return TaskStatus.Success;
            }
            _npcController.TriggerEvent(NpcEvents.EscapeZombieAnling);
            _hasSay = true;
            return TaskStatus.Success;
        }
    }
}
