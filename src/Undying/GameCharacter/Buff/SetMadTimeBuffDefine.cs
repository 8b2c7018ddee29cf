/*
 * Asset definition that names its buff "SetMadTime" and builds each SetMadTimeBuff with remainTime
 * set to the configured duration and AccumulatedTime starting at zero.
 */
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName="Undying/Character/Buff/SetMadTimeBuffDefine")]
    public class SetMadTimeBuffDefine : CharacterBuffDefine<SetMadTimeBuff>
    {
        public override string GetBuffId()
        {
            return "SetMadTime";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new SetMadTimeBuff { remainTime = duration, AccumulatedTime = 0};
        }
    }
}
