/*
 * Offers and performs placing an inventory item with Anling, for items whose prototype has the
 * Placement extension type. CheckInteract hides the option when Anling is missing, cannot use
 * items or is dying. It also hides it when an endurance-tracked item has none left, when the toy
 * robot is fully charged, or when Anling is not the main-player kind. Finally it hides it when a
 * probe command cannot be pushed, and in that case a busy tip is shown. OnInteract hands the item
 * to TryUsePlacementItem, which decides success.
 */
using Undying.Inventory;
using Undying.Service;
using Undying.GameCharacter.Player;
using Undying.GameCharacter;
using Undying.Item;

namespace Undying
{
    public class AnlingPlaceInteract : ItemInteractBase
    {
        public override (bool show, string name) CheckInteract(ItemReference itemRef)
        {
            var anlingPlayer = CharacterService.GetAnling();

            if (anlingPlayer == null)
            {
                return (false, string.Empty);
            }

            if (!anlingPlayer.CanUseItem)
            {
                return (false, string.Empty);
            }
            if (anlingPlayer.IsDying)
            {
                return (false, string.Empty);
            }
            var itemData = ItemService.GetItemPrototypeByItemId(itemRef.ItemId);

            if (itemData.CheckExtType(ExtType.Placement))
            {
                // Endurance-tracked items are hidden once endurance reaches 0; items without
                // endurance skip this check.
                if (itemData.CheckWithEndurance() &&itemRef.Endurance == 0)
                {
                    return (false, string.Empty);
                }
                if (itemRef.ItemId == "Item_Tools_Toy_Robot_T01")
                {
                    var itemInfo = itemRef.GetItemInfo();
                    // The toy robot is hidden when its charge is full, e.g. CurrentValue 10 with
                    // MaxValue 10; at 9 it stays available.
                    if (itemInfo.GetMutablePropertyValue("CurrentValue") >= itemInfo.GetMutablePropertyValue("MaxValue"))
                    {
                        return (false, string.Empty);
                    }
                }

                var player = CharacterService.GetAnling();
                if (!(player is IMainPlayerAnling))
                {
                    return (false, string.Empty);
                }
                
                // A blocked check also shows the busy tip, so calling CheckInteract can put a tip
                // on screen.
                if (CheckCantUseAndTip(player,"PlaceTrapCommand"))
                {
                    return (false, string.Empty);
                }
               

                var usePrefix = LanguageService.GetTranslation("UI/Inventory/Use");
                return (true, Language.GetTheTranslation("Anling") + " " + usePrefix);
            }
            return (false, string.Empty);
        }

        public override (bool show, bool consumed) OnInteract(ItemReference itemRef)
        {
            // Returns neither shown nor consumed unless Anling is the main-player kind. Any change
            // to the item count is left to TryUsePlacementItem.
            if (!(CharacterService.GetAnling() is IMainPlayerAnling player))
            {
                return (false, false);
            }
            if (player.TryUsePlacementItem(itemRef))
            {
                return (true, true);
            }

            return (false, false);
        }
        
        /// <summary>
        /// Returns true when the player is a main player that would refuse a general command of
        /// cmdType, after showing the busy tip for its member type. A player that is not a main
        /// player returns false. The command is built only to ask CheckCanPushCommand and is not
        /// pushed here.
        /// </summary>
        private static bool CheckCantUseAndTip(IPlayer player, string cmdType)
        {
            if (player is IMainPlayer mainPlayer)
            {
                if (!mainPlayer.CheckCanPushCommand(new InterruptableGeneralCommand { CommandType = cmdType }))
                {
                    var tipKey = string.Empty;
                    switch (player.GetMemberType())
                    {
                        case MemberType.Anling:
                            tipKey = "UI_Inventory_BusyTip_Anling";
                            break;
                        case MemberType.Cody:
                            tipKey = "UI_Inventory_BusyTip_Cody";
                            break;
                    }

                    HUD_Tip.Instance.Show(Language.GetTheTranslation(tipKey));

                    return true;
                }
            }

            return false;
        }
    }
}
