/*
 * Asset defining the ReduceUpperLimitPermanentlyWhenThirstyReachZero buff. GetBuffId returns that
 * fixed id, and GetBuff creates a separate buff on each call with remainTime taken from the
 * asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceUpperLimitPermanentlyWhenThirstyReachZeroBuffDefine")]
    public class ReduceUpperLimitPermanentlyWhenThirstyReachZeroBuffDefine: CharacterBuffDefine<ReduceUpperLimitPermanentlyWhenThirstyReachZeroBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceUpperLimitPermanentlyWhenThirstyReachZero";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new ReduceUpperLimitPermanentlyWhenThirstyReachZeroBuff()
            {
                remainTime = this.duration,
            };
        }
    }
    
}
