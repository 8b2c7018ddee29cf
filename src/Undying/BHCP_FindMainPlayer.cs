/*
 * Looks up the main player and writes its transform into _outTargetTrans for later tasks,
 * succeeding only when both the player and its transform exist. On failure the shared variable
 * keeps its previous value.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    [TaskDescription("Find Main Player")]
    public class BHCP_FindMainPlayer : BHC_Base
    {
        public SharedTransform _outTargetTrans;

        public override TaskStatus OnUpdate()
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer == null)
            {
                return TaskStatus.Failure;
            }
            Transform trans = mainPlayer.GetTransform();
            if (trans == null)
            {
                return TaskStatus.Failure;
            }
            _outTargetTrans.Value = trans.transform;
            return TaskStatus.Success;
        }
    }
}
