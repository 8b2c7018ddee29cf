/*
 * Serializable buff storing an integer attack-power amount under the id IncreaseAttackPowerValue.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using UnityEngine;
    using Undying;

    [Serializable]
    public class IncreaseAttackPowerValueBuff: CharacterBuffBase
    {
        public int value;

        /// <summary>
        /// Declared explicitly because the int constructor would otherwise remove the parameterless
        /// one.
        /// </summary>
        public IncreaseAttackPowerValueBuff()
        {
        }
        
        public IncreaseAttackPowerValueBuff(int v)
        {
            value = v;
        }

        
        public override string GetBuffId()
        {
            return "IncreaseAttackPowerValue";
        }
    }
}
