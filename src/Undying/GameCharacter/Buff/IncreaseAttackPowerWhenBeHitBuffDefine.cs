/*
 * Asset defining the IncreaseAttackPowerWhenBeHit buff. It returns the buff's own id and builds
 * each new buff from the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseAttackPowerWhenBeHitBuffDefine")]
    public class IncreaseAttackPowerWhenBeHitBuffDefine: CharacterBuffDefine<IncreaseAttackPowerWhenBeHitBuff>
    {
        public override string GetBuffId()
        {
            return "IncreaseAttackPowerWhenBeHit";
        }

        public override CharacterBuffBase GetBuff()
        {
            // BeHitCount starts at 0 on every new instance.
            return new IncreaseAttackPowerWhenBeHitBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
