/*
 * Turns a blueprint item into a learned blueprint. CheckInteract offers "Use" when the blueprint
 * database maps the item id to a blueprint id. OnInteract adds that blueprint id through
 * CraftService and removes one of the item.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;

namespace Undying
{
    public class UseBlueprintInteract : ItemInteractBase
    {
        public override (bool, string) CheckInteract(Undying.Inventory.ItemReference itemRef)
        {
            if (SingletonData.BlueprintDatabase.GetBlueprintId(itemRef.ItemId) != null)
            {
                return (true, LanguageService.GetTranslation("UI/Inventory/Use"));
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(Undying.Inventory.ItemReference itemRef)
        {
            // The blueprint id is looked up again here rather than carried over from
            // CheckInteract.
            CraftService.AddBlueprint(SingletonData.BlueprintDatabase.GetBlueprintId(itemRef.ItemId));
            itemRef.ChangeCount(-1);
            return (true, true);
        }
    }
}
