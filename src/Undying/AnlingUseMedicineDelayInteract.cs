/*
 * Offers and applies the delay potable, which adds a buff that postpones Anling's madness by a
 * configured number of hours. CheckInteract hides it once the night madness state is
 * PotableAndNailEffected, and while the buff is already on Anling. OnInteract spends one item,
 * configures and adds the buff, and shows an inform message with the delay as a clock time.
 */
using Undying.Buff;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;
using Undying.GameCharacter;

namespace Undying
{
    public class AnlingUseMedicineDelayInteract : ItemInteractBase
    {
        /// <summary>
        /// Supplies DelayHour, the postponement, and DurationHour, how long the buff lasts.
        /// </summary>
        [SerializeField] private MedicineDelayConfigAsset medicineDelayConfig;

        public override (bool show, string name) CheckInteract(ItemReference itemRef)
        {
            if (AnlingService.GetNightMadState() == NightMadStateType.PotableAndNailEffected)
            {
                return (false, string.Empty);
            }

            if (itemRef.ItemId == "Item_Medicine_Delay_Potable_T01" ) 
            {
                var anling = CharacterService.GetAnling();
                if (anling.GetBuff("DelayMadTimeMedicineBuff") is not null)
                {
                    return (false, string.Empty);
                }
                var usePrefix = Language.GetTheTranslation("UI/Inventory/Use");
                return (true, Language.GetTheTranslation(nameof(MemberType.Anling)) + " " + usePrefix);
            }
            return (false, string.Empty);
        }

        public override (bool show, bool consumed) OnInteract(ItemReference itemRef)
        {
            var itemId = itemRef.ItemId;
            
            // The count is reduced before the duplicate-buff check. A call while the buff is
            // present therefore still spends one item and reports not consumed.
            itemRef.ChangeCount(-1);
            
            var anling = CharacterService.GetAnling();
            
            if (anling.GetBuff("DelayMadTimeMedicineBuff") is not null)
            {
                return (true,false);
            }
            
            var delayMadTimeMedicineBuff = BuffService.GetBuffInstance("DelayMadTimeMedicineBuff");

            // Fields are set only when the instance is a DelayMadTimeMedicineBuff. Any other
            // instance is added as returned. For example, DurationHour 4 gives remainTime 14400.
            if (delayMadTimeMedicineBuff is DelayMadTimeMedicineBuff delayMadTimeMedicineBuffInstance)
            {
                delayMadTimeMedicineBuffInstance.BuffSourceType = BuffSourceType.Item;
                delayMadTimeMedicineBuffInstance.BuffSource = itemId;
                delayMadTimeMedicineBuffInstance.delayHour  = medicineDelayConfig.DelayHour;
                delayMadTimeMedicineBuffInstance.remainTime = 3600 * medicineDelayConfig.DurationHour;
            }
            
            anling.AddBuff(delayMadTimeMedicineBuff);
            
            // The delay is shown as a two-digit hour, e.g. DelayHour 3 gives "03:00".
            UIService.ShowInform("DelayPotableActivated", $"{medicineDelayConfig.DelayHour:00}:00");
            
            return (true, true);
        }
    }
}
