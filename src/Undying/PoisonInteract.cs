/*
 * Offers poisoning for the two potion items and, when chosen, starts the poisoning flow in the
 * serialized inventory dialog.
 */
using Undying.Inventory;
using UnityEngine;

namespace Undying
{
    public class PoisonInteract : ItemInteractBase
    {
        [SerializeField] private Dialog_Inventory dialogInventory;

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {

            string itemId = itemRef.ItemId;
            if (itemId == "Item_Material_WeaponPoisonPotion_T01" || itemId == "Item_Material_ParalyzingPotion_T01")
            {
                return (true, LanguageService.GetTranslation("UI_Inventory_Poison"));
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            // Only starts the dialog's flow; the potion is reported as not consumed here.
            dialogInventory.StartPoisoning();
            return (true, false);
        }
    }
}
