/*
 * Asset defining the IncreaseHungerUpperLimit buff. It gives each new buff the asset's duration
 * and identifies it by a fixed id.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseHungerUpperLimitBuffDefine")]
    public class IncreaseHungerUpperLimitBuffDefine: CharacterBuffDefine<IncreaseHungerUpperLimitBuff>
    {
        public override string GetBuffId()
        {
            return "IncreaseHungerUpperLimit";
        }

        public override CharacterBuffBase GetBuff()
        {
            // Other buff fields keep their defaults.
            return new IncreaseHungerUpperLimitBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
