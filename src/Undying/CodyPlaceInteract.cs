/*
 * Lets Cody place a placement-type item from the inventory. CheckInteract requires Cody to exist
 * and not be dying or stunned, and a sick Cody must be in the take-care state. The item must also
 * pass per-item limits. OnInteract hands the item to TryUsePlacementItem and reports its result
 * for both flags.
 */
using System.Linq;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CodyPlaceInteract : ItemInteractBase
    {
        /// <summary>
        /// Trap item ids whose placement is additionally gated by CodyService.CanPlaceTrap.
        /// </summary>
        private string[] TrapItemIds = { "Item_Tools_Trap_T01", "Item_Weapon_Trap_Mine_T01", "Item_Weapon_Trap_BearTrap_T01", "Item_Weapon_Trap_GroundSpike_T01" };

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            var cody = CharacterService.GetCody();
            if (cody is null) return (false, string.Empty);
            if (cody is ISickPartner && !CharacterService.CheckInTakeCareState())
                return (false, string.Empty);
            if (cody.IsDying) return (false, string.Empty);

            if (cody.IsStun) return (false, string.Empty);

            var itemPrototype = ItemService.GetItemPrototypeByItemId(itemRef.ItemId);
            string action = LanguageService.GetTranslation("UI/Inventory/Use");

            if (Item.ItemDataExtension.CheckExtType(itemPrototype, Item.ExtType.PlacementItem))
            {
                // Items that track endurance cannot be placed once their endurance reaches 0.
                if (Item.ItemDataExtension.CheckWithEndurance(itemPrototype) && itemRef.Endurance == 0)
                {
                    return (false, string.Empty);
                }

                string itemId = itemRef.ItemId;
                // The toy robot is refused once its CurrentValue has reached or passed its
                // MaxValue property.
                if (itemId == "Item_Tools_Toy_Robot_T01")
                {
                    var itemInfo = itemRef.GetItemInfo();
                    if (itemInfo.GetMutablePropertyValue("CurrentValue") >=
                        itemInfo.GetMutablePropertyValue("MaxValue"))
                    {
                        return (false, string.Empty);
                    }
                }

                if (TrapItemIds.Contains(itemId) && !Undying.GameCharacter.CodyService.CanPlaceTrap)
                {
                    return (false, string.Empty);
                }

                return (true, Language.GetTheTranslation("Cody") + " " + action);
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            if (CharacterService.GetCody().TryUsePlacementItem(itemRef))
            {
                return (true, true);
            }

            return (false, false);
        }
    }
}
