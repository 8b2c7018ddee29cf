/*
 * Offers a reload action for an item equipped by the Anling member. CheckInteract shows it only
 * when the Anling controller can reload, its current weapon has a magazine that is not full, and
 * the shared inventory can provide at least one of that weapon's bullet items. OnInteract only
 * triggers the reload on the controller.
 */
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Undying
{
    public class ReloadInteract : ItemInteractBase
    {
        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            // An item equipped by any other member never offers a reload.
            if (InventoryService.GetCharacterEquippedWithThisItem(itemRef) == MemberType.Anling)
            {
                AnlingMainCharacterController anling = CharacterService.GetAnling() as AnlingMainCharacterController;

                if (anling != null)
                {
                    if (!anling.CheckCanReload())
                    {
                        return (false, null);
                    }

                    // A weapon without a magazine makes this null, so no reload is offered.
                    IWeaponWithMagazine counter = anling.CurrentWeapon as IWeaponWithMagazine;

                    if (counter != null && !counter.MagazineFull &&
                        InventoryService.CommonInventory.GetCanProvideCount(counter.BulletItemId) > 0)
                    {
                        return (true, LanguageService.GetTranslation("UI/Inventory/Reload"));
                    }
                }
            }

            return (false, null);
        }

        /// <summary>
        /// Repeats none of the CheckInteract conditions; only a missing Anling controller makes it
        /// fail.
        /// </summary>
        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            AnlingMainCharacterController anling = CharacterService.GetAnling() as AnlingMainCharacterController;

            if (anling != null)
            {
                anling.TriggerReload();
                return (true, true);
            }

            return (false, false);
        }
    }
}
