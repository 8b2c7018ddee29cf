/*
 * Asset that creates IncreaseDamageBuff instances set to the asset's duration, relying on the base
 * class for GetBuffId.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenuAttribute(menuName = "Undying/Character/Buff/IncreaseDamageBuffDefine")]
    public class IncreaseDamageBuffDefine: CharacterBuffDefine<IncreaseDamageBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new IncreaseDamageBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
