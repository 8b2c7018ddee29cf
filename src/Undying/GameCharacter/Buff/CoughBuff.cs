/*
 * Cough buff state that implements IIntervalBuff on unscaled game time. It takes its interval from
 * coughIntervalInMinutes and keeps a counter that only its two methods change.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [System.Serializable]
    public class CoughBuff : CharacterBuffBase, IIntervalBuff
    {
        public bool canCough = false;
        public int coughIntervalInMinutes;

        public override string GetBuffId()
        {
            return "Cough";
        }

        public TimeUpdateModeType TimeUpdateMode => TimeUpdateModeType.UnscaleGameTime;
        /// <summary>
        /// Minutes times 60, so 5 gives 300 and 0 gives 0.
        /// </summary>
        public int UpdateInterval => coughIntervalInMinutes * 60; 
        public int AccumulatedCount { get; private set; }

        public void AddOneAccumulatedCount()
        {
            AccumulatedCount += 1;
        }

        public void ClearAccumulatedCount()
        {
            AccumulatedCount = 0;
        }
    }
}
