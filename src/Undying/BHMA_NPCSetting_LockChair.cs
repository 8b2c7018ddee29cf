using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    [TaskCategory("Mission")]
    public class BHMA_NPCSetting_LockChair : BHMA_Base
    {
        [SerializeField]
        private string npcId;
        [SerializeField]
        private bool _lockChair;

        public override void OnStart()
        {
            var rtd = NPCSystem.instance.GetNPC_RTDData(npcId);
            rtd._lockChair = _lockChair;
            var controller = NPCSystem.instance.GetNPCController(npcId);
            // Freezes all position and rotation so the seated NPC cannot be moved; avoidance
            // priority 0 is the highest, so other agents go around it.
            controller.transform.parent.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
            controller.transform.parent.GetComponent<NavMeshAgent>().avoidancePriority = 0;
            controller.transform.parent.GetComponent<PushableItem>().DisableInteraction();
        }
    }
}
