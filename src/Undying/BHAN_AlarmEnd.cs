/*
 * Behavior tree action that plays a timeline on its NPC and keeps returning Running until the
 * timeline finishes. It then reports Success and switches the NPC back to its normal AI.
 */
using UnityEngine;
using UnityEngine.Timeline;
using Undying;
using BehaviorDesigner.Runtime;
using SF;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHAN_AlarmEnd : BHA_Base
    {
        [SerializeField]
        private string _title;
        private NPCController _npc;
        public SharedVector3 _targetPos;
        private TaskStatus result;

        public override void OnAwake()
        {
            // The owner is cast once, at wake-up; a user that is not an NPCController leaves _npc
            // null.
            _npc = user as NPCController;
        }

        public override void OnStart()
        {
            result = TaskStatus.Running;
            StartPerformance();
            result = TaskStatus.Running;
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }

        /// <summary>
        /// Because this is async void, OnStart does not wait for it; OnUpdate keeps returning
        /// Running until the await completes and result becomes Success.
        /// </summary>
        private async void StartPerformance()
        {
            _title = "PickItem";
            await _npc.PlayTimeline(_title);
            result = TaskStatus.Success;
            (_npc as NPCControllerNormalAI).AI_StartToNormal(true);
        }
    }
}
