/*
 * Asset defining the DropHpWhenThirsty buff. Its id matches the one the buff reports, and each
 * GetBuff call returns a new buff timed by the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/DropHpWhenThirstyBuffDefine")]
    public class DropHpWhenThirstyBuffDefine: CharacterBuffDefine<DropHpWhenThirstyBuff>
    {
        public override string GetBuffId()
        {
            return "DropHpWhenThirsty";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new DropHpWhenThirstyBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
