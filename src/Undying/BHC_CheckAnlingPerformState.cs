/*
 * Succeeds only when the Anling character exists, implements IAnling and reports IsMad; a null or
 * non-IAnling result fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using Undying.Service;
using UnityEngine;
using Undying.GameCharacter;

namespace Undying {
    [TaskName("CheckAnlingIsMad")]
    public class BHC_CheckAnlingPerformState : BHC_Base
    {
        public override TaskStatus OnUpdate()
        {
            var anling = CharacterService.GetAnling();
            if (anling is IAnling  { IsMad: true })
                return TaskStatus.Success;
            return TaskStatus.Failure;
        } 
    }
}
