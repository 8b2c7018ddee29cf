/*
 * Decides whether Anling can be offered an inventory item as food or medicine, and carries out
 * that use. CheckInteract returns whether to show the option and its label. It gates on game
 * state, on whether Anling exists and can use items, and on two storyline tasks. Until the
 * cheesecloth-use task has passed, only the cheesecloth is offered. OnInteract sends listed
 * medicine for a zombie-partner Anling through an injection whose callback spends the item, and
 * every other case through TryEatFood.
 */
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using System;
using System.Linq;
using Undying.Item;

namespace Undying
{
    public class AnlingEatFoodInteract : ItemInteractBase
    {
        /// <summary>
        /// Medicine ids that are usable without being food. OnInteract also uses this list to pick
        /// which items go through injection for the zombie-partner controller.
        /// </summary>
        private readonly string[] _medicineItemList = new[] { "Item_Medicine_Cheesecloth_T01","Item_Medicine_External_T01","Item_Medicine_Herb_Ready_T01"};
        public override (bool show, string name) CheckInteract(ItemReference itemRef)
        {
            // While commands are being chosen with Anling as the main player, the option is
            // hidden.
            if (GameStateService.CurrentGameState == GameState.CommandChoosingBegin && WorldService.GetMainPlayerType() == MemberType.Anling)
            {
                return (false, string.Empty);
            }
            var anlingPlayer = CharacterService.GetAnling();

            if (anlingPlayer == null)
            {
                return (false, string.Empty);
            }

            if (!anlingPlayer.CanUseItem)
            {
                return (false, string.Empty);
            }
            
            // Before the cheesecloth-making task has passed, no item is offered at all.
            if (!StorylineService.CheckTaskPassed("TaskID_SceneBehavior_GameBeginningMakeCheesecloth"))
            {
                return (false, string.Empty);
            }
            // During the tutorial stretch between the two cheesecloth tasks, every item except the
            // cheesecloth is hidden.
            if (!StorylineService.CheckTaskPassed("TaskID_SceneBehavior_GameBeginningUseCheesecloth"))
            {
                if(itemRef.ItemId != "Item_Medicine_Cheesecloth_T01")
                {
                    return (false, string.Empty);
                }
                
                // && binds tighter than ||, so a listed medicine passes without the food check,
                // while any other item must have the Food extension type and be accepted by
                // CheckCanEatFood.
                if (_medicineItemList.Contains(itemRef.ItemId) || ItemService.GetItemPrototypeByItemId(itemRef.ItemId).CheckExtType(ExtType.Food) && anlingPlayer.CheckCanEatFood(itemRef))
                {
                    // The label is the translated name followed by a space and the translated use
                    // word.
                    var usePrefix = Language.GetTheTranslation("UI/Inventory/Use");
                    return (true, Language.GetTheTranslation("Anling") + " " + usePrefix);
                }
                return (false, string.Empty);
            }
            if (_medicineItemList.Contains(itemRef.ItemId) || ItemService.GetItemPrototypeByItemId(itemRef.ItemId).CheckExtType(ExtType.Food) && anlingPlayer.CheckCanEatFood(itemRef))
            {
                var usePrefix = Language.GetTheTranslation("UI/Inventory/Use");
                return (true, Language.GetTheTranslation("Anling") + " " + usePrefix);
            }
            return (false, string.Empty);
        }

        public override (bool show, bool consumed) OnInteract(ItemReference itemRef)
        {
            var anling = CharacterService.GetAnling();
            
            var itemId = itemRef.ItemId;
            
            // Only a zombie-partner Anling takes listed medicine by injection; any other Anling,
            // or any unlisted item, falls through to TryEatFood.
            if (anling is AnlingZombiePartnerController zombiePartnerController && _medicineItemList.Contains(itemRef.ItemId))
            {
                var itemInfo = ItemService.CreateItemInfo(itemId, 1);
                // The item count is reduced only inside the callback handed to TryInject, not
                // here. A true result from TryInject is reported as consumed, and a false one as
                // shown but not consumed.
                if (zombiePartnerController.TryInject(itemInfo, ()=>
                {
                    // If the reference is no longer valid when the callback runs, nothing is spent
                    // and no effect is applied.
                    if (!itemRef.IsValid())
                    {
                        return;
                    }

                    itemRef.ChangeCount(-1);

                    // A food effect is applied only when the injected item's prototype also has
                    // the Food extension type.
                    if (ItemService.GetItemPrototypeByItemId(itemId).CheckExtType(ExtType.Food))
                    {
                        zombiePartnerController.ApplyFoodEffect(itemId);
                    }
                }))
                {
                    return (true, true);
                }
                
                return (true, false);
            }

            // On success the eat-food event receives the item id and Anling's member type as a
            // string.
            if (anling.TryEatFood(itemRef))
            {
                EventService.TriggerEatFoodEvent( itemId, anling.GetMemberType().ToString());
                return (true, true);
            }

            return (false, false);
        }
    }
}
