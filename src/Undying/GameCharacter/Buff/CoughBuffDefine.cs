/*
 * Asset defining the Cough buff. GetBuffId returns the same id as CoughBuff itself, and GetBuff
 * creates a CoughBuff with the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/CoughBuffDefine")]
    public class CoughBuffDefine: CharacterBuffDefine<CoughBuff>
    {
        public override string GetBuffId()
        {
            return "Cough";
        }
        public override CharacterBuffBase GetBuff()
        {
            return new CoughBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
