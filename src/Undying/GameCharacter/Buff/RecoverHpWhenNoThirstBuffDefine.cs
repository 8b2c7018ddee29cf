/*
 * Asset that creates RecoverHpWhenNoThirstBuff instances carrying the asset's duration. With no
 * GetBuffId here, the id comes from the base class.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/RecoverHpWhenNoThirstBuffDefine")]
    public class RecoverHpWhenNoThirstBuffDefine: CharacterBuffDefine<RecoverHpWhenNoThirstBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new RecoverHpWhenNoThirstBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
