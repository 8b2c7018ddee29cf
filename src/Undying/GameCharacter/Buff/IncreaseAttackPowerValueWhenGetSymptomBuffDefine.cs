/*
 * Asset defining the IncreaseAttackPowerValueWhenGetSymptom buff. Its id matches the buff's own,
 * and GetBuff creates a new buff with the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseAttackPowerWhenGetSymptomBuffDefine")]
    public class IncreaseAttackPowerValueWhenGetSymptomBuffDefine: CharacterBuffDefine<IncreaseAttackPowerValueWhenGetSymptomBuff>
    {
        public override string GetBuffId()
        {
            return "IncreaseAttackPowerValueWhenGetSymptom";
        }

        public override CharacterBuffBase GetBuff()
        {
            // getSymptomCount and value start at the int default of 0.
            return new IncreaseAttackPowerValueWhenGetSymptomBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
