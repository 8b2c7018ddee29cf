/*
 * Matches the HUD's in-danger state against targetState. While the HUD instance does not exist it
 * returns Running, so the tree waits instead of failing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using UnityEngine;

namespace Undying {
    public class BHC_CheckInDanger : BHC_Base
    {
        [SerializeField] private InDangerState targetState;
        public override TaskStatus OnUpdate()
        {
            if (HUD_MainHatred.Instance == null)
                return TaskStatus.Running;

            if (HUD_MainHatred.Instance._inDangerState == targetState)
                return TaskStatus.Success;
            
            return TaskStatus.Failure;
        }
    }
}
