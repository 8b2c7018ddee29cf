/*
 * Asset defining the madness potion buff with the fixed id MadnessPotionBuff. Each GetBuff call
 * returns a new buff lasting the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/MadnessPotionBuffDefine")]
    public class MadnessPotionBuffDefine: CharacterBuffDefine<MadnessPotionBuff>
    {
        public override string GetBuffId()
        {
            return "MadnessPotionBuff";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new MadnessPotionBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
