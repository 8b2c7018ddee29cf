/*
 * Asset defining the IncreaseDamageDefensePerDay buff. It has a fixed id, and its GetBuff returns
 * a new IncreaseDamageDefensePerDay object with remainTime taken from the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseDamageDefensePerDayBuffDefine")]
    public class IncreaseDamageDefensePerDayBuffDefine: CharacterBuffDefine<IncreaseDamageDefensePerDay>
    {
        public override string GetBuffId()
        {
            return "IncreaseDamageDefensePerDay";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new IncreaseDamageDefensePerDay()
            {
                remainTime = this.duration
            };
        }
    }
}
