/*
 * Asset defining the HelpCodyCostHp buff. Its id matches the buff's own, and GetBuff returns a new
 * buff with the asset's duration and the default cost of 25.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/HelpCodyCostHpBuffDefine")]
    public class HelpCodyCostHpBuffDefine: CharacterBuffDefine<HelpCodyCostHpBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new HelpCodyCostHpBuff()
            {
                remainTime = this.duration,
            };
        }

        public override string GetBuffId()
        {
            return "HelpCodyCostHp";
        }
    }
}
