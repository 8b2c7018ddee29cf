/*
 * Action that sets a fixed friendship level on the NPCController at or under a shared GameObject.
 * It fails if the object or the controller is missing.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace Undying
{
    [TaskCategory("Undying/NPC")]
    public class BHAN_SetNpcFriendshipLevel : BHAN_Base
    {
        [Header("需确保NPC在场")]
        public SharedGameObject _npc;
        public NpcRelationshipV2 _npcRelationshipV2;
        public override TaskStatus OnUpdate()
        {
            if (!_npc.Value)
            {
                return TaskStatus.Failure;
            }
            // GetComponentInChildren also searches the object itself, so the shared value may
            // point at the controller's own object or at any ancestor of it.
            var npc = _npc.Value.GetComponentInChildren<NPCController>();
            if (npc == null)
            {
                return TaskStatus.Failure;
            }
            npc.SetNpcFriendshipLevel(_npcRelationshipV2);

            return TaskStatus.Success;
        }
    }
}
