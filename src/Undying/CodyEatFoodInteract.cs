/*
 * Lets Cody eat a food item from the inventory. CheckInteract requires Cody to exist and a
 * specific storyline task to be passed. A sick Cody must also be in the take-care state, and he
 * must not be dying. The item's prototype must carry the Food extension. OnInteract refuses the
 * wine item with a tip and otherwise tries to eat the item, firing the eat event on success.
 */
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CodyEatFoodInteract : ItemInteractBase
    {
        /// <summary>
        /// Translation key for the tip shown when the wine item is chosen.
        /// </summary>
        [SerializeField] private string codyUseWineKey;

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            var cody = CharacterService.GetCody();
            if (cody is null) return (false, string.Empty);
            if (!StorylineService.CheckTaskPassed("TaskID_SceneBehavior_GameBeginningMakeCheesecloth")) return (false, string.Empty);
            if (cody is ISickPartner && !CharacterService.CheckInTakeCareState())
                return (false, string.Empty);
            if (cody.IsDying) return (false, string.Empty);

            if (Item.ItemDataExtension.CheckExtType(ItemService.GetItemPrototypeByItemId(itemRef.ItemId), Item.ExtType.Food))
            {
                string action = Language.GetTheTranslation("UI/Inventory/Use");
                return (true, Language.GetTheTranslation("Cody") + " " + action);
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            string itemId = itemRef.ItemId;
            // Wine passes CheckInteract as a food but is never eaten; it only shows a tip and
            // reports not consumed.
            if(itemId == "Item_Food_Wine_T01")
            {
                HUD_Tip.Instance.Show(LanguageService.GetTranslation(codyUseWineKey));
                return (true, false);
            }
            var cody = CharacterService.GetCody();

            // The eat event fires only when TryEatFood succeeds; failure reports the action as
            // neither shown nor consumed.
            if (cody.TryEatFood(itemRef))
            {
                EventService.TriggerEatFoodEvent(itemId, cody.GetMemberType().ToString());
                return (true, true);
            }

            return (false, false);
        }
    }
}
