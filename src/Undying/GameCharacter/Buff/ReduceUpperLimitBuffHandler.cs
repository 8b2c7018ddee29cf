/*
 * Notifies the player when an upper-limit reduction buff is added to or removed from an Anling
 * owner. On add, buffs with a System source are skipped; otherwise the notice carries the buff
 * source, its symptom level and the buff's value. On remove, attribute upper limits are refreshed
 * first and the notice shows the upper end of the recovered range. BuffUpdate does no work, so the
 * handler acts only on add and remove.
 */
using UnityEngine;
using Undying.Service;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceHpUpperLimitBuffHandler")]
    public class ReduceUpperLimitBuffHandler : BuffHandlerBase
    {
        /// <summary>
        /// No per-tick work: this handler only reacts when the buff is added or removed.
        /// </summary>
        public override void BuffUpdate(IBuffOwner a, CharacterBuffBase buff, uint ticks)
        {

        }

        public override void OnAddBuff(IBuffOwner buffOwner, CharacterBuffBase buff)
        {
            // System-sourced buffs produce no notice; this return comes before the owner and type
            // checks.
            if (buff.BuffSourceType == Undying.GameCharacter.Buff.BuffSourceType.System) return;
            if (buffOwner is Anling)
            {
                string buffSource = buff.BuffSource;
                // The level is looked up once and passed to whichever of the three notices matches
                // the buff's type.
                SymptomLevelType levelType = AnlingService.GetBuffSourceLevel(buff);
                // The type checks run in order (Hp, Hunger, Thirsty); a buff of none of these
                // types shows nothing.
                if (buff is ReduceHpUpperLimitBuff)
                {
                    AnlingService.ShowReduceHpUpperLimitValueInform(buffSource, levelType, ((ReduceHpUpperLimitBuff)buff).value);
                }
                else
                {
                    if (buff is ReduceHungerUpperLimitBuff)
                    {
                        AnlingService.ShowReduceHungerUpperLimitInform(buffSource, levelType, ((ReduceHungerUpperLimitBuff)buff).value);
                    }
                    else
                    {
                        if (buff is ReduceThirstyUpperLimitBuff)
                        {
                            AnlingService.ShowReduceThirstyUpperLimitInform(buffSource, levelType, ((ReduceThirstyUpperLimitBuff)buff).value);
                        }
                    }
                }
            }
        }

        public override void OnRemoveBuff(IBuffOwner buffOwner, CharacterBuffBase buff)
        {
            // Unlike OnAddBuff, there is no BuffSourceType check here, so removing a
            // System-sourced buff also refreshes limits and shows a notice.
            if (buffOwner is Anling)
            {
                // The refresh runs before GetAttributeRange is read, so the shown value is the
                // range's y (upper end) after the refresh.
                AnlingService.RefreshAttributeUpperLimit();
                if (buff is ReduceHpUpperLimitBuff)
                {
                    AnlingService.ShowRecoverHpUpperLimitInform(AnlingService.GetAttributeRange("Hp").y);
                }
                else
                {
                    if (buff is ReduceHungerUpperLimitBuff)
                    {
                        AnlingService.ShowRecoverHungerUpperLimitInform(AnlingService.GetAttributeRange("Hunger").y);
                    }
                    else
                    {
                        if (buff is ReduceThirstyUpperLimitBuff)
                        {
                            AnlingService.ShowRecoverThirstyUpperLimitInform(AnlingService.GetAttributeRange("Thirsty").y);
                        }
                    }
                }
            }
        }
    }
}
