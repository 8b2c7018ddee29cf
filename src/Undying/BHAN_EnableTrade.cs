/*
 * Action that, on start, copies a configured cant-trade talk id onto the scene proxy of the given
 * NPC.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHAN_EnableTrade : BHA_Base
    {
        [SerializeField] string _npcId;
        [SerializeField] string _cantTradeTalk;

        /// <summary>
        /// All the work happens here; OnUpdate is not overridden, so the task's status comes from
        /// BHA_Base.
        /// </summary>
        public override void OnStart()
        {
            var sceneProxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(_npcId);
            if (sceneProxy != null)
            {
                sceneProxy._cantTradeTalk = _cantTradeTalk;
            }
            else
            {
                // A missing proxy is only logged and is not retried.
                Debug.LogError("Can not Get npc Scene Proxy " + _npcId);
            }
        }

    }
}
