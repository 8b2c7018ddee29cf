/*
 * Replaces an inventory stack with the same count of raw meat in the same slot; CheckInteract
 * never offers this action.
 */
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class PeelInteract : ItemInteractBase
    {
        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            // A Cody main player without the peeling skill gets a tip naming the skill limit, and
            // nothing changes.
            if (CharacterService.GetMainPlayer() is ICody && !CodyService.CanPeel)
            {
                UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                    LanguageService.GetTranslation(CodyService.IndependentlyPeelingSkillLimit)));
                return (true, false);
            }

            // The slot index is read before the item is provided, because providing removes it.
            // The cast requires the container to be a CommonInventory.
            int slotIndex = ((CommonInventory)itemRef.Container).GetSlotIndexByItemReference(itemRef);
            if (InventoryService.CommonInventory.TryProvideItem(itemRef, out var info))
            {
                // The meat count equals the provided count and is received back at the original
                // slot index.
                var receiveInfo = ItemService.CreateItemInfo("Item_Material_Meat_Raw_T01", info.count);
                InventoryService.CommonInventory.TryReceiveItemAt(receiveInfo, slotIndex, out _);
            }

            return (true, false);
        }
    }
}
