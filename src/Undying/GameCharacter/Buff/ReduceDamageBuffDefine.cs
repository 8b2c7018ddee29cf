/*
 * Asset defining the damage reduction buff under the fixed id ReduceDamageBuff. It returns a new
 * buff with the asset's duration on each GetBuff call.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceDamageBuffDefine")]
    public class ReduceDamageBuffDefine: CharacterBuffDefine<ReduceDamageBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceDamageBuff";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new ReduceDamageBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
