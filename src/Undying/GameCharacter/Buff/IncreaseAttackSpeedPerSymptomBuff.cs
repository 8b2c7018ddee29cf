/*
 * Serializable buff with no fields of its own, identified as IncreaseAttackSpeedPerSymptom.
 */
namespace Undying.GameCharacter.Buff
{
    using System;

    [Serializable]
    public class IncreaseAttackSpeedPerSymptomBuff: CharacterBuffBase
    {
        public override string GetBuffId()
        {
            return "IncreaseAttackSpeedPerSymptom";
        }
    }
}
