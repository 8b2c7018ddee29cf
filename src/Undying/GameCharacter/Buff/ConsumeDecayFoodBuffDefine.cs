/*
 * Asset producing ConsumeDecayFoodBuff instances that carry the asset's duration. There is no
 * GetBuffId override here, so the id comes from the inherited implementation.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ConsumeDecayFoodBuffDefine")]
    public class ConsumeDecayFoodBuffDefine: CharacterBuffDefine<ConsumeDecayFoodBuff>
    {
        
        public override CharacterBuffBase GetBuff()
        {
            return new ConsumeDecayFoodBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
