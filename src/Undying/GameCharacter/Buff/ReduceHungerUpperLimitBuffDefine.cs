/*
 * Asset defining the ReduceHungerUpperLimit buff. It reports a fixed id and builds a new buff from
 * the asset's duration on every GetBuff call.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using UnityEngine.Serialization;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceHungerUpperLimitBuffDefine")]
    public class ReduceHungerUpperLimitBuffDefine: CharacterBuffDefine<ReduceHungerUpperLimitBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceHungerUpperLimit";
        }

        public override CharacterBuffBase GetBuff()
        {
            // Other fields keep the buff's defaults.
            return new ReduceHungerUpperLimitBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
