/*
 * Offers an action for items that ItemService places in an item group. CheckInteract excludes one
 * crowbar id, then picks a translation key from the group name ("Water" or "CutWood") and formats
 * that text with an empty argument. OnInteract opens the inventory dialog's first-use panel with
 * the item id and group name.
 */
using Undying.Inventory;
using Undying.Service;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Undying
{
    public class SetGroupPreferredItemInteract : ItemInteractBase
    {
        [SerializeField] private Dialog_Inventory dialogInventory;

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            string itemId = itemRef.ItemId;
            if (itemId == "Item_Weapon_Melee_Crowbar_T01") return (false, string.Empty);
            (bool, string) inGroup = ItemService.ItemInItemGroup(itemId);
            if (inGroup.Item1)
            {
                string text = "";
                switch (inGroup.Item2)
                {
                    case "Water":
                        text = "UI/Inventory/WaterDefault";
                        break;

                    case "CutWood":
                        text = "UI/Inventory/ChopDefault";
                        break;
                }

                // The empty string fills the translated text's format placeholder with nothing.
                return (true, string.Format(LanguageService.GetTranslation(text), string.Empty));
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            string itemId = itemRef.ItemId;
            (bool findItem, string) inGroup = ItemService.ItemInItemGroup(itemId);
            dialogInventory.OpenFirstUsePanel(itemId, inGroup.Item2);
            // Reports success with the second flag false, after handing off to the dialog.
            return (true, false);
        }
    }
}
