/*
 * Asset defining the DropHpPerHour buff. It returns the same id the buff reports and builds each
 * buff with the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;
    using Undying.GameCharacter.Buff;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/DropHpPerHourBuffDefine")]
    public class DropHpPerHourBuffDefine : CharacterBuffDefine<DropHpPerHourBuff>
    {
        public override string GetBuffId()
        {
            return "DropHpPerHour";
        }

        public override CharacterBuffBase GetBuff()
        {
            // Each call yields a separate instance.
            return new DropHpPerHourBuff()
            {
                remainTime = this.duration,
            };
        }
    }
}
