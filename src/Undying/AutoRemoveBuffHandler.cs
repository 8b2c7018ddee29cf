/*
 * Counts down remainTime on buffs that implement IAutoRemoveBuff by the elapsed ticks, stopping at
 * zero; other buffs, and buffs already at zero or below, are left unchanged.
 */
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Character/Buff/Handler/AutoRemoveBuffHandler")]
    public class AutoRemoveBuffHandler : BuffHandlerBase
    {
        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
        {
            if (buff is IAutoRemoveBuff)
            {
                if (buff.remainTime > 0)
                {
                    // Clamping keeps the result from going negative: remainTime 3 with 5 ticks
                    // becomes 0, while 10 with 4 ticks becomes 6.
                    if (buff.remainTime < ticks)
                    {
                        buff.remainTime = 0;
                    }
                    else
                    {
                        buff.remainTime -= (int)ticks;
                    }
                }
            }
        }
    }
}
