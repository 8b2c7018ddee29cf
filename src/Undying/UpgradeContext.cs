/*
 * Gathers and returns the materials for one upgrade of an IUpgradable on behalf of a player.
 * ProvideMaterials takes every required material from inventory. If any material cannot be taken,
 * it gives back the ones already taken and reports failure. On success it keeps the taken items,
 * so ReturnMaterials can refund them later. Upgrade only forwards to the target.
 */
using System.Collections.Generic;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Plants;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class UpgradeContext
    {
        public IUpgradable Upgradable { get; set; }

        Undying.GameCharacter.Player.IPlayer _player;

        /// <summary>
        /// Set only by a successful ProvideMaterials. A failed call leaves it null.
        /// </summary>
        Undying.Item.ItemInfo[] providedItems;

        /// <summary>
        /// True only for disassembly platforms, common inventories and storage boxes.
        /// </summary>
        public bool IsLoop => Upgradable is DisassemblePlatformBehaviour || Upgradable is CommonInventory || Upgradable is StorageBoxBehaviour;

        /// <summary>
        /// The time a repeatable upgrade takes, as the upgrade dialogs show it (10).
        /// </summary>
        public int CostTime => RepeatableUpgradeCostTime;

        private const int RepeatableUpgradeCostTime = 10;

        public UpgradeContext(IUpgradable upgradable, Undying.GameCharacter.Player.IPlayer player)
        {
            Upgradable = upgradable;
            _player = player;
        }

        public bool ProvideMaterials()
        {
            // Cleared first, so a failed attempt does not leave items from an earlier call to be
            // returned.
            providedItems = null;
            List<Undying.Item.ItemInfo> itemInfos = new List<Undying.Item.ItemInfo>();
            foreach (var item in Upgradable.GetUpgradeMaterials())
            {
                string[] searchLevels = null;
                // At home, both house levels are searched. Elsewhere only the current level is
                // searched. The choice is made again for each material.
                if (LevelService.CheckInHome())
                {
                    searchLevels = new string[] { "AnLing_House_L1", "AnLing_House_L2" };
                }
                else
                {
                    searchLevels = new string[] { LevelService.GetCurrentLevelId() };
                }

                // For materials [A x2, B x1], if A is taken and B is not, the loop below returns A
                // and the method returns false.
                if (!InventoryService.TryProvideInventoryItem(item.itemId, item.count, searchLevels, out Undying.Item.ItemInfo itemInfo))
                {
                    Debug.LogError("升级消耗物品" + item.itemId + "失败");

                    // Items taken before the failing one are given back.
                    foreach (var taken in itemInfos)
                    {
                        ItemService.ReturnItem(taken, _player);
                    }
                    return false;
                }
                else
                {
                    itemInfos.Add(itemInfo);
                }
            }

            providedItems = itemInfos.ToArray();
            // The consumed items are shown at the upgradable's world position, and only after
            // every material has succeeded.
            UIService.ShowConsumeItems(itemInfos.ToArray(), Upgradable.Entity.transform.position);

            return true;
        }

        /// <summary>
        /// Expects an earlier successful ProvideMaterials call, since that call fills
        /// providedItems.
        /// </summary>
        public void ReturnMaterials()
        {
            foreach (var item in providedItems)
            {
                ItemService.ReturnItem(item, _player);
            }
        }

        public void Upgrade()
        {
            Upgradable.Upgrade();
        }
    }
}
