/*
 * Marks the NPC on this GameObject as escaped by setting the escape flag on its blackboard, and
 * succeeds on the same tick.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class SetEscaped : Action
    {
        private NPCController _npcController;
        public override void OnStart()
        {
            // The controller is looked up again on every start, before the flag is set in the
            // update.
            _npcController = gameObject.GetComponent<NPCController>();
        }

        public override TaskStatus OnUpdate()
        {
            this._npcController.NpcBlackboard._escapeFlag = true;
            return TaskStatus.Success;
        }
    }
}
