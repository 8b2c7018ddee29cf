/*
 * Asset defining the ReduceHpUpperLimit buff. It has a fixed id and a GetBuff that returns a new
 * buff whose remainTime is the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceHpUpperLimitBuffDefine")]
    public class ReduceHpUpperLimitBuffDefine: CharacterBuffDefine<ReduceHpUpperLimitBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceHpUpperLimit";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new ReduceHpUpperLimitBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
