/*
 * Asset creating IncreaseBagCapacityBuff instances with the asset's duration. None is declared
 * here, so its id comes from the inherited GetBuffId.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseBagCapacityBuffDefine")]
    public class IncreaseBagCapacityBuffDefine: CharacterBuffDefine<IncreaseBagCapacityBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new IncreaseBagCapacityBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
