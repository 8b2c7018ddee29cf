/*
 * Asset that only supplies the id ReduceDamageTakenPercent. Building the buff is left to the
 * inherited GetBuff.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceDamageTakenPercentBuffDefine")]
    public class ReduceDamageTakenPercentBuffDefine: CharacterBuffDefine<ReduceDamageTakenPercentBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceDamageTakenPercent";
        }
    }
}
