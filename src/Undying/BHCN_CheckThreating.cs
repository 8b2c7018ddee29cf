/*
 * Conditional that succeeds while the NPC is an NPCControllerNormalAI with
 * _behaviourFlag_weaponMoveTo set, and fails for any other controller.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHCN_CheckThreating : BHC_Base
    {
        private NPCController npcController;

        public override void OnAwake()
        {
            // Cast once at wake-up; a user that is not an NPC leaves this null, and the later cast
            // then yields Failure.
            npcController = user as NPCController;
        }

        public override TaskStatus OnUpdate()
        {
            var normalAI = npcController as NPCControllerNormalAI;

            if (normalAI != null)
            {
                if (normalAI._behaviourFlag_weaponMoveTo)
                {
                    return TaskStatus.Success;
                }
            }
            return TaskStatus.Failure;
        }
    }
}
