/*
 * Declares the sickness buff and its asset. The buff keeps an integer totalReducedTime and
 * overrides IsReachEnd. The asset creates each buff with the configured duration and
 * totalReducedTime at 0.
 */
namespace Undying.GameCharacter.Buff
{
    using System;
    using UnityEngine;
    using Undying;
    [Serializable]
    public class SicknessBuff: CharacterBuffBase
    {
        public int totalReducedTime = 0;

        public override string GetBuffId()
        {
            return "SicknessBuff";
        }

        /// <summary>
        /// Always false, whatever remainTime holds.
        /// </summary>
        public override bool IsReachEnd()
        {
            return false;
        }
    }

    [CreateAssetMenu(menuName = "Undying/Character/Buff/SicknessBuffDefine")]
    public class SicknessBuffDefine: CharacterBuffDefine<SicknessBuff>
    {
        public override string GetBuffId()
        {
            return "SicknessBuff";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new SicknessBuff()
            {
                remainTime = this.duration,
                totalReducedTime = 0
            };
        }
    }
}
