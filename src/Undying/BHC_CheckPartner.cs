/*
 * Behavior tree condition that waits for a partner player to exist, then checks whether its member
 * type equals _partnerMemberType.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.GameCharacter;

namespace Undying
{
    /// <summary>
    /// 检测组团类型
    /// </summary>
    public class BHC_CheckPartner : BHC_Base
    {
        [UnityEngine.SerializeField]
        private MemberType _partnerMemberType;

        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            //查找partner角色
            IPartner member = CharacterService.GetPartnerPlayer();
            // While there is no partner the task returns Running, so the tree waits here instead
            // of failing.
            if (member == null)
            {
                return TaskStatus.Running;
            }

            // The partner is cast to IPlayer to read its member type; a mismatch fails.
            if (((IPlayer)member).GetMemberType() == _partnerMemberType)
            {
                return TaskStatus.Success;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }
    }
}
