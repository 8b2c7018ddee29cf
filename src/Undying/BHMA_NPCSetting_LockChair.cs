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
            // Locking freezes all position and rotation so the seated NPC cannot be moved; avoidance
            // priority 0 is the highest, so other agents go around it. Unlocking frees the position
            // (rotation stays frozen), gives back the default priority 50 and lets it be pushed again.
            controller.transform.parent.GetComponent<Rigidbody>().constraints = _lockChair ? RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ : RigidbodyConstraints.FreezeRotation;
            controller.transform.parent.GetComponent<NavMeshAgent>().avoidancePriority = _lockChair ? 0 : 50;
            var pushableItem = controller.transform.parent.GetComponent<PushableItem>();
            if (_lockChair)
                pushableItem.DisableInteraction();
            else
                pushableItem.EnableInteraction();
        }
    }
}
