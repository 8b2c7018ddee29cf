/*
 * Asset defining the AdditionalAttributeDrop buff. GetBuffId returns a fixed id, and GetBuff
 * builds a new buff from the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/AdditionalAttributeDropBuffDefine")]
    public class AdditionalAttributeDropBuffDefine: CharacterBuffDefine<AdditionalAttributeDropBuff>
    {
        public override string GetBuffId()
        {
            return "AdditionalAttributeDrop";
        }

        public override CharacterBuffBase GetBuff()
        {
            // Each call returns a new instance with AccumulatedTime set to 0, so its timing starts
            // over.
            return new AdditionalAttributeDropBuff()
            {
                remainTime = this.duration,
                AccumulatedTime = 0
            };
        }
    }
}
