/*
 * Succeeds when the Cody character's experience for targetType is at least largerOrEqual, so 5
 * against a threshold of 5 succeeds and 4.9 fails. A missing or non-ICody character fails.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying {
    public class BHCP_CheckExp : BHC_Base
    {
        [SerializeField] private BasicAbilityType targetType;
        [SerializeField] private float largerOrEqual;
        [SerializeField] private bool checkHistory;
        
        public override TaskStatus OnUpdate()
        {
            if (CharacterService.GetCody() is ICody cody)
            {
                if (!checkHistory)
                {
                    if (cody.GetExp(targetType) >= largerOrEqual)
                        return TaskStatus.Success;
                }
                else
                {
                    if (cody.GetExp(targetType) >= largerOrEqual)
                        return TaskStatus.Success;
                }
                return TaskStatus.Failure;
            }
            else 
                return TaskStatus.Failure;
        }
    }
}
