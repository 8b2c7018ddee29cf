/*
 * Makes the NPC on this GameObject start the talk group held in the shared variable, by raising a
 * ForceTalkEvent_TalkGroup on its controller. The task succeeds at once without waiting for the
 * talk to end.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Undying/NPC")]
    public class StartNPCTalkGroup : Action
    {
        [SerializeField]
        private SharedTalkGroup talkGroup;

        private NPCController _npcController;

        public override void OnStart()
        {
            _npcController = GetComponent<NPCController>();
        }

        public override TaskStatus OnUpdate()
        {
            _npcController.TriggerEvent<ForceTalkEvent_TalkGroup>(
                new ForceTalkEvent_TalkGroup(talkGroup.Value)
            );
            return TaskStatus.Success;
        }
    }
}
