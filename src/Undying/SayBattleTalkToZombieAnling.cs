/*
 * Action that fires the BattleZombieAnling event on the NPC on its first update and succeeds.
 * Later updates of this instance just succeed.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Undying
{
    public class SayBattleTalkToZombieAnling : Action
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
            _npcController.TriggerEvent(NpcEvents.BattleZombieAnling);
            _hasSay = true;
            return TaskStatus.Success;
        }
    }
}
