/*
 * Asset defining the IncreaseAttackPowerValue buff. It has a fixed id matching the buff's and a
 * factory for new buffs.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseAttackPowerValueBuffDefine")]
    public class IncreaseAttackPowerValueBuffDefine: CharacterBuffDefine<IncreaseAttackPowerValueBuff>
    {
        public override string GetBuffId()
        {
            return "IncreaseAttackPowerValue";
        }

        public override CharacterBuffBase GetBuff()
        {
            // Every buff starts with value 1 and the asset's duration.
            return new IncreaseAttackPowerValueBuff(1)
            {
                remainTime = this.duration
            };
        }
    }
}
