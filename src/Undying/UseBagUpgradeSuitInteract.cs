/*
 * Consumes a bag upgrade item to add inventory slots to the main player. Start initialises the
 * config asset, which then maps item ids to upgrade configs. CheckInteract offers "Use" for any id
 * that has a config. OnInteract removes one of the item, adds that config's slot count and marks
 * the shared inventory dirty.
 */
using UnityEngine;

namespace Undying
{
    public class UseBagUpgradeSuitInteract : ItemInteractBase
    {
        [SerializeField] private BagUpgradeConfigAsset configAsset;

        void Start()
        {
            configAsset.Init();
        }
        public override (bool, string) CheckInteract(Undying.Inventory.ItemReference itemRef)
        {
            if (configAsset.TryGetBagUpgradeConfig(itemRef.ItemId, out var config))
            {
                // ?? turns a null translation into an empty label.
                return (true, LanguageService.GetTranslation("UI/Inventory/Use") ?? "");
            }
            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(Undying.Inventory.ItemReference itemRef)
        {
            if (configAsset.TryGetBagUpgradeConfig(itemRef.ItemId, out var config))
            {
                var mainPlayer = Service.CharacterService.GetMainPlayer();
                // The item count drops by one before the slots are added, and the inventory is
                // marked dirty only after both changes.
                itemRef.ChangeCount(-1);
                mainPlayer.AddSlot(config.slotCount);
                Service.InventoryService.CommonInventory.MarkDirty();
                return (true, false);
            }
            return (false, false);
        }
    }
}
