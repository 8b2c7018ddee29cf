/*
 * Buff that counts how many areas a character is inside. Entering any area sets remainTime to -1,
 * and leaving the last one restarts the countdown from stickTime. It also reports an update
 * interval and an accumulated tick count for the IIntervalBuff driver, and takes its id from the
 * serialized buffId.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying.GameCharacter.Buff
{
    #region Area Buff

    [System.Serializable]
    public class AreaDamageBuff : CharacterBuffBase, IAutoRemoveBuff, IIntervalBuff, IDamageSource, IAreaBuff
    {
        public string buffId;
        public int stickTime;

        private int areaCount = 0;

        [FormerlySerializedAs("Damage")]
        public float damage;
        public float percent;
        public PoisoningBuff.DamageModeType damageMode;

        public int updateInterval = 3600;

        public override string GetBuffId() => buffId;

        public void EnterArea()
        {
            areaCount++;
            remainTime = -1;
        }

        public void ExitArea()
        {
            areaCount--;
            // Clamping to zero stops a surplus ExitArea from leaving the count negative, so the
            // next EnterArea starts again from one.
            if (areaCount <= 0)
            {
                areaCount = 0;
                remainTime = stickTime;
            }
        }
        
        public TimeUpdateModeType TimeUpdateMode => TimeUpdateModeType.UnscaleGameTime;

        public int UpdateInterval => updateInterval;

        public int AccumulatedCount { get; private set; }
        public void AddOneAccumulatedCount() => AccumulatedCount += 1;
        public void ClearAccumulatedCount() => AccumulatedCount = 0;
    }
    #endregion
}
