/*
 * Asset for the paralyzed buff. Each GetBuff call returns a new buff with its remaining time and
 * total time both set to the asset's duration.
 */
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying.Buff
{
    [CreateAssetMenu(menuName = "Undying/Character/Buff/ParalyzedBuffDefine")]
    public class ParalyzedBuffDefine : CharacterBuffDefine<ParalyzedBuff>
    {
        public override string GetBuffId()
        {
            return "Paralyzed";
        }

        public override CharacterBuffBase GetBuff()
        {
            return new ParalyzedBuff()
            {
                remainTime = duration,
                totalTime = duration
            };
        }
    }
}
