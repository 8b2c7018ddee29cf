/*
 * Asset creating RecoverHpInHomeBuff instances with remainTime from the asset's duration. The id
 * comes from the inherited GetBuffId.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/RecoverHpInHomeBuffDefine")]
    public class RecoverHpInHomeBuffDefine: CharacterBuffDefine<RecoverHpInHomeBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new RecoverHpInHomeBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
