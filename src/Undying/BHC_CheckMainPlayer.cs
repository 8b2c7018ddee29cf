/*
 * Succeeds when the main player's member type equals _mainPlayerMemberType and fails otherwise.
 * With no main player yet it returns Running, holding the branch until one exists.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class BHC_CheckMainPlayer : BHC_Base
    {
        [SerializeField]
        private MemberType _mainPlayerMemberType;

        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer == null)
                return TaskStatus.Running;
            if (mainPlayer.GetMemberType() == _mainPlayerMemberType)
                return TaskStatus.Success;
            return TaskStatus.Failure;
        }
    }
}
