/*
 * Asset defining the ReduceUpperLimitPermanentlyWhenHungerReachZero buff. GetBuffId returns that
 * fixed id, and GetBuff creates a separate buff per call with remainTime from the asset's
 * duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceUpperLimitPermanentlyWhenHungerReachZeroBuffDefine")]
    public class ReduceUpperLimitPermanentlyWhenHungerReachZeroBuffDefine: CharacterBuffDefine<ReduceUpperLimitPermanentlyWhenHungerReachZeroBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceUpperLimitPermanentlyWhenHungerReachZero";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new ReduceUpperLimitPermanentlyWhenHungerReachZeroBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
