/*
 * Turns accumulated interval counts on a CoughBuff into one cough permission. While canCough is
 * false and the count is positive, it sets canCough and clears the count, so several counts
 * collapse into one. While canCough is true, the count is left untouched.
 */
using Undying;
using Undying.GameCharacter.Buff;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Character/Buff/Handler/CoughBuffHandler")]
    public class CoughBuffHandler : BuffHandlerBase<CoughBuff>
    {
        protected override void TheBuffUpdate(IBuffOwner buffOwner, CoughBuff buff, uint ticks)
        {
            if (buff.canCough)
            {
                return;
            }

            if (buff.AccumulatedCount > 0)
            {
                buff.canCough = true;
                buff.ClearAccumulatedCount();
            }
        }
    }
}
