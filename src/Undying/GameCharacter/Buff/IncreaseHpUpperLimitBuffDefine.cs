/*
 * Asset defining the HP upper-limit increase buff under the fixed id IncreaseHpUpperLimitBuff.
 * GetBuff returns a new buff whose remainTime is the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using Undying;
    using UnityEngine;
    using UnityEngine.Serialization;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseHpUpperLimitBuffDefine")]
    public class IncreaseHpUpperLimitBuffDefine: CharacterBuffDefine<IncreaseHpUpperLimitBuff>
    {
        public override string GetBuffId()
        {
            return "IncreaseHpUpperLimitBuff";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new IncreaseHpUpperLimitBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
