/*
 * Offers and performs equipping an inventory item on the configured party member. CheckInteract
 * rejects camera mode and a missing, dying or mad character. It also rejects a sick partner
 * outside the take-care state and items already equipped by anyone. Otherwise it defers to
 * CheckCanEquipItem. OnInteract queues the change while the character cannot change equipment, and
 * otherwise equips immediately.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class EquipInteract : ItemInteractBase
    {
        [SerializeField] MemberType memberType;

        [SerializeField] InventoryService inventoryService;

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            if (GameStateService.CurrentGameState == GameState.CAMERA) return (false, string.Empty);

            var player = CharacterService.GetByMemberType(memberType);

            if (player is null) return (false, string.Empty);
            if (player.IsDying) return (false, string.Empty);
            if (player is ISickPartner && !CharacterService.CheckInTakeCareState())
                return (false, string.Empty);
            if (player is IAnling anling && anling.IsMad) return (false, string.Empty);
            // An item already equipped by any member is not offered again.
            if (InventoryService.GetCharacterEquippedWithThisItem(itemRef) !=
                MemberType.Invalid)
                return (false, string.Empty);

            if (player.CheckCanEquipItem(itemRef))
            {
                return (true,
                    LanguageService.GetTranslation(player.GetMemberType().ToString()) + " " +
                    LanguageService.GetTranslation("UI/Inventory/Equip"));
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            var player = CharacterService.GetByMemberType(memberType);
            var toEquipPlace = ItemService.GetItemEquipSlotType(itemRef.ItemId);
            // While equipment changes are blocked, a request with the item's slot type is queued
            // through InventoryService instead of equipping now.
            if (!player.CanChangeEquipment)
            {
                InventoryService.AddChangeEquipmentRequest(new ChangeEquipmentRequest(player, itemRef, toEquipPlace));
                return (true, false);
            }

            if (player.TryEquip(
                itemRef))
            {
                // The equip sound plays only on success; equipping never reports the item as
                // consumed.
                Sound.SoundPlayer.PlayOneShot2D("event:/SFX/Generic/Item Equip");
                return (true, false);
            }

            return (false, false);
        }
    }
}
