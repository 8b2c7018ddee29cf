/*
 * Mission task that copies _useSecondPos into the NPC's runtime data field _useSpePos when it
 * starts.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Mission")]
    public class BHMA_NPCSetting_Pos : BHMA_Base
    {
        [SerializeField]
        private string npcId;
        [SerializeField]
        private bool _useSecondPos;

        public override void OnStart()
        {
            var rtd = NPCSystem.instance.GetNPC_RTDData(npcId);
            rtd._useSpePos = _useSecondPos;
        }
    }
}
