/*
 * Action that switches an NPC's normal AI to the state named by a shared string, then always
 * reports Success.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHAN_ChangeNPCAI : BHAN_Base
    {
        public SharedString _aiId;
        NPCAIStateType _stateType = NPCAIStateType.NPCAI_Enter;
        public override void OnAwake()
        {
            // When the string does not parse, TryParse still writes its out value, setting
            // _stateType to the enum's default and overwriting the NPCAI_Enter initializer.
            Enum.TryParse(_aiId.Value, out _stateType);
        }

        public override TaskStatus OnUpdate()
        {
            // Users that are not NPCControllerNormalAI are skipped, and the task still succeeds.
            var normalAI = user as NPCControllerNormalAI;
            if (normalAI != null)
            {
                normalAI.ChangeAI(_stateType);
            }

            return TaskStatus.Success;
        }
    }
}
