/*
 * Mission task that switches an NPC to _targetState through its system proxy when it starts.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Mission")]
    public class BHMA_NPCSetting_State : BHMA_Base
    {
        [SerializeField]
        private string npcId;
        [SerializeField]
        private NPCState _targetState;

        public override void OnStart()
        {
            var npcSystemProxy = NPCSystem.instance.GetNpcSystemProxy(npcId);
            // An id without a proxy is skipped without an error.
            if (npcSystemProxy != null)
            {
                npcSystemProxy.ChangeState(_targetState);
            }
        }
    }
}
