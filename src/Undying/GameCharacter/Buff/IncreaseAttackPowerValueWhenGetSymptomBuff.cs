/*
 * Serializable buff with two integer fields, a symptom count and an amount, identified as
 * IncreaseAttackPowerValueWhenGetSymptom.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using UnityEngine;
    using Undying;
    
    [Serializable]
    public class IncreaseAttackPowerValueWhenGetSymptomBuff: CharacterBuffBase
    {
        public int getSymptomCount;
        public int value;
        public override string GetBuffId()
        {
            return "IncreaseAttackPowerValueWhenGetSymptom";
        }
    }
}
