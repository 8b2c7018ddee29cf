/*
 * Serializable buff tracking a hit count under the id IncreaseAttackPowerWhenBeHit.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using UnityEngine;
    using Undying;

    [Serializable]
    public class IncreaseAttackPowerWhenBeHitBuff: CharacterBuffBase
    {
        /// <summary>
        /// Skipped by serialization, so a restored buff's count is 0.
        /// </summary>
        [NonSerialized]
        public float BeHitCount;

        public override string GetBuffId()
        {
            return "IncreaseAttackPowerWhenBeHit";
        }
    }
}
