/*
 * Asset that creates CantUseFoodBuff instances with the asset's duration. It overrides only
 * GetBuff, so its id comes from the inherited GetBuffId.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/CantUseFoodBuffDefine")]
    public class CantUseFoodBuffDefine: CharacterBuffDefine<CantUseFoodBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new CantUseFoodBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
