/*
 * When a RecoverHpPerHourBuff has pending counts, adds buff.value to "Hp" on the character looked
 * up by the owner's MemberType. This happens once per update, however many counts are pending, and
 * then the counts are cleared. Non-player owners and dying players get their counts cleared
 * without healing.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Character/Buff/Handler/RecoverHpPerHourBuffHandler")]
    public class RecoverHpPerHourBuffHandler : BuffHandlerBase<RecoverHpPerHourBuff>
    {
        protected override void TheBuffUpdate(IBuffOwner buffOwner, RecoverHpPerHourBuff buff, uint ticks)
        {
            if (buff.AccumulatedCount == 0)
            {
                return;
            }

            if (buffOwner is PlayerCharacter pc)
            {
                if (!pc.isDying)
                {
                    var character = CharacterService.GetByMemberType(pc.MemberType);
                    character?.AddAttributeValue("Hp", buff.value);
                }
            }

            buff.ClearAccumulatedCount();
        }
    }
}
