/*
 * Asset producing RecoverHpWhenSatiatedBuff instances, each with remainTime set from the asset's
 * duration. GetBuffId is inherited from CharacterBuffDefine.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/RecoverHpWhenSatiatedBuffDefine")]
    public class RecoverHpWhenSatiatedBuffDefine: CharacterBuffDefine<RecoverHpWhenSatiatedBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new RecoverHpWhenSatiatedBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
