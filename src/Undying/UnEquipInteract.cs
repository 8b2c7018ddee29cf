/*
 * Offers and performs unequipping for the party member chosen in the inspector. CheckInteract
 * refuses the action during photo capture, when that character is missing or dying, for a sick
 * partner outside the take-care state, and for an Anling who is mad. It then defers to the
 * player's CheckCanUnEquipItem and builds a label from the member name and "Unequip". OnInteract
 * finds the item's equip slot; during an attack it queues a change request, otherwise it unequips
 * at once and plays the equip sound.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using Undying.Sound;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Undying
{
    public class UnEquipInteract : ItemInteractBase
    {
        [SerializeField] MemberType memberType;
        [SerializeField] private InventoryService inventoryService;

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            if (GameStateService.CurrentGameState == GameState.CapturePhotos)
            {
                return (false, string.Empty);
            }

            IPlayer player = CharacterService.GetByMemberType(memberType);

            if (player == null)
            {
                return (false, string.Empty);
            }

            if (player.IsDying)
            {
                return (false, string.Empty);
            }

            if (player.IsDying)
            {
                return (false, string.Empty);
            }

            if (player is ISickPartner && !CharacterService.CheckInTakeCareState())
            {
                return (false, string.Empty);
            }

            IAnling anling = player as IAnling;

            // The property pattern matches only a non-null IAnling whose IsMad is true; other
            // members pass through.
            if (anling is { IsMad: true })
            {
                return (false, string.Empty);
            }

            if (player.CheckCanUnEquipItem(itemRef))
            {
                return (true, $"{LanguageService.GetTranslation(player.GetMemberType().ToString())} {LanguageService.GetTranslation("UI/Inventory/Unequip")}");
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            IPlayer player = CharacterService.GetByMemberType(memberType);

            if (player == null)
            {
                return (false, false);
            }

            // An item with no equip slot type cannot be unequipped and fails here.
            EquipmentSlotType? equipmentSlotType = ItemService.GetItemEquipSlotType(itemRef.ItemId);

            if (equipmentSlotType.HasValue == false)
            {
                return (false, false);
            }

            if (player.IsAttacking())
            {
                // Queued instead of applied immediately; the request carries ItemReference.Null as
                // the item for that slot.
                InventoryService.AddChangeEquipmentRequest(new ChangeEquipmentRequest(player, ItemReference.Null, equipmentSlotType));
                return (true, false);
            }

            player.UnEquip(equipmentSlotType.Value);
            SoundPlayer.PlayOneShot2D("event:/SFX/Generic/Item Equip", -1f);

            return (true, false);
        }
    }
}
