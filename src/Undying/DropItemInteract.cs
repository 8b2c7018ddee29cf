/*
 * Offers and performs dropping an inventory item on the ground. CheckInteract hides the option for
 * temporarily locked slots, equipped items and unique items. It is also hidden while the main
 * player is Cody at a hide point. OnInteract unequips the item if needed, removes the whole stack
 * from the common inventory, and drops it near the main player.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class DropItemInteract : ItemInteractBase
    {
        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            var commonInventory=InventoryService.CommonInventory;

            // With a common inventory present, a slot flagged IsTempLocked blocks the drop.
            if (commonInventory is not null)
            {
                var slotReference = commonInventory.GetSlot(commonInventory.GetSlotIndexByItemReference(itemRef));
                if (slotReference.IsTempLocked) return (false, string.Empty);
            }

            if (InventoryService.GetCharacterEquippedWithThisItem(itemRef) !=
                MemberType.Invalid)
                return (false, string.Empty);
            
            string name = Language.GetTheTranslation("UI/Inventory/Drop");
            var mainPlayer = CharacterService.GetMainPlayer();

            // The drop is offered unless the main player is Cody inside a hide point; unique items
            // are never offered.
            if(mainPlayer.GetMemberType() != MemberType.Cody || !CodyService.InHidePoint)
                if(!ItemService.IsUniqItem(itemRef.ItemId))
                    return (true, name);

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            // Only items held in a CommonInventory are handled; any other container returns
            // (false, false).
            if (itemRef.Container is CommonInventory inventory)
            {
                int slotIndex = inventory.GetSlotIndexByItemReference(itemRef);
                // The slot reference is captured before unequipping, so the stack is later taken
                // from the same slot.
                ItemSlotReference tempRef = new ItemSlotReference(inventory, slotIndex);
                var equipedCharacter=InventoryService.GetCharacterEquippedWithThisItem(itemRef);
                if (equipedCharacter != MemberType.Invalid)
                {
                    var character = CharacterService.GetByMemberType(equipedCharacter);
                    character.UnEquip(itemRef);
                }

                // The full count in the slot is provided. The stack is scattered at a random point
                // within radius 1.0 of the main player.
                if (inventory.TryProvideItemAtSlot(tempRef, tempRef.GetItemSlot().GetCount(), out var toDropItem))
                {
                    IMainPlayer player = CharacterService.GetMainPlayer();
                    ItemService.DropItemAtCircleRandom(toDropItem, player.Position, 1.0f);
                }

                // Reports not consumed even after dropping.
                return (true, false);
            }

            return (false, false);
        }
    }
}
