/*
 * Action that copies the partner player's Hp into the shared float result. When there is no
 * partner, it fails without writing anything.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;

namespace Undying
{
    public class GetPartnerPlayerHp : Action
    {
        public SharedFloat result;
        public override TaskStatus OnUpdate()
        {
            var player = CharacterService.GetPartnerPlayer();
            if (player != null)
            {
                result.Value = CharacterService.GetPartnerPlayer().Hp;
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
