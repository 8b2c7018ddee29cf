/*
 * Asset creating DropHpInRainBuff instances with the asset's duration. hpDropPerHour keeps the
 * buff's default of 3, and the id is inherited.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    
    [CreateAssetMenu(menuName = "Undying/Character/Buff/DropHpInRainBuffDefine")]
    public class DropHpInRainBuffDefine: CharacterBuffDefine<DropHpInRainBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new DropHpInRainBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
