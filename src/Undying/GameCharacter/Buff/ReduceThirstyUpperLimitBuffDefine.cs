/*
 * Asset defining the ReduceThirstyUpperLimit buff under a fixed id. GetBuff returns a new buff
 * timed by the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using UnityEngine.Serialization;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceThirstyUpperLimitBuffDefine")]
    public class ReduceThirstyUpperLimitBuffDefine: CharacterBuffDefine<ReduceThirstyUpperLimitBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceThirstyUpperLimit";
        }

        public override CharacterBuffBase GetBuff()
        {
            // AccumulatedTime is reset to 0 so each new buff starts counting from zero.
            return new ReduceThirstyUpperLimitBuff()
            {
                remainTime = this.duration,
                AccumulatedTime = 0
            };
        }
    }
}
