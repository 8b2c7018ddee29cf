/*
 * Asset defining the IncreaseThirstyUpperLimit buff. GetBuffId returns a fixed id, and GetBuff
 * builds a new buff timed by the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseThirstyUpperLimitBuffDefine")]
    public class IncreaseThirstyUpperLimitBuffDefine: CharacterBuffDefine<IncreaseThirstyUpperLimitBuff>
    {
        public override string GetBuffId()
        {
            return "IncreaseThirstyUpperLimit";
        }

        public override CharacterBuffBase GetBuff()
        {
            // One new instance is made per call.
            return new IncreaseThirstyUpperLimitBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
