/*
 * Adds the elapsed ticks to a buff's AccumulatedTime and turns each full UpdateInterval beyond it
 * into one accumulated count. For example, interval 10 and accumulated 25 give two counts and
 * leave 5.
 */
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying
{

    [CreateAssetMenu(menuName = "Undying/Character/Buff/Handler/IntervalBuffHandler")]
    public class IntervalBuffHandler : BuffHandlerBase
    {
        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
        {
            if (buff is IIntervalBuff intervalBuff)
            {
                buff.AccumulatedTime += (int)ticks;
                // The comparison is strict, so a remainder equal to the interval stays: 20 with
                // interval 10 gives one count and keeps 10.
                while (buff.AccumulatedTime > intervalBuff.UpdateInterval)
                {
                    buff.AccumulatedTime -= intervalBuff.UpdateInterval;
                    intervalBuff.AddOneAccumulatedCount();
                }
            }
        }
    }
}
