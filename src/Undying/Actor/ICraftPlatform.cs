using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A crafting platform: a worker joins with a recipe and a count, the platform takes the
    /// materials, works for a while and gives the output; it can also be upgraded.
    /// </summary>
    public interface ICraftPlatform
    {
        GameObject GameObject { get; }
        GameObject Entity { get; }
        bool CanCostPower { get; }
        Transform AnlingAnchor { get; }
        Transform CodyAnchor { get; }
        string CraftPlatformId { get; }
        CraftPlatformType PlatformType { get; }
        CraftAnimationType CraftAnimationType { get; }
        int Level { get; }
        string InteractId { get; }
        string FixInteractId { get; }
        string UpgradeInteractId { get; }
        string CraftingRecipeId { get; set; }
        int CraftingCount { get; set; }
        bool CraftStarted { get; }
        uint CraftStartTime { get; }
        void MainWorkerJoin(IWorker worker, int craftCount, bool isUpgrade = false, bool _isCleanWater = false);
        void MainWorkerExit();
        void CostPower(float value);
        float GetCraftDuration(string recipeId, int craftCount, bool costPower);
        float GetCraftPowerCost(string recipeId, int craftCount);
        ItemInfo[] GetOutput(string craftId, int craftCount);
        ItemInfo[] GetGivePlayerNormalItem(string craftId, int craftCount);
        void CraftSuccess();
        void Upgrade();
        bool SubUpgrade();
        ConsumeItemData[] GetUpgradeConsumeMats();
        ConsumeItemData[] GetSubUpgradeConsumeMats();
        (string, string) GetUpgradeInfoText();
        (string, string) GetSubUpgradeInfoText();

        /// <summary>
        /// Takes the materials of craftCount crafts from the team's inventory, only when all of
        /// them are there. A platform that is a cook platform costs its recipe's materials and
        /// fuel.
        /// </summary>
        bool ProvideMaterials(string recipeId, int craftCount, out ItemInfo[] providedItems)
        {
            providedItems = Array.Empty<ItemInfo>();
            var materials = this is ICookPlatform cookPlatform
                ? cookPlatform.GetMaterialsCost(true)
                : Array.Empty<ItemMaterial>();
            var store = InventoryService.CommonInventory;
            if (materials.Any(x => store.GetCanProvideCount(x.itemId) < x.count * craftCount))
            {
                return false;
            }

            var provided = new List<ItemInfo>();
            foreach (var material in materials)
            {
                if (store.TryProvideItem(material.itemId, material.count * craftCount, out var item))
                {
                    provided.Add(item);
                }
            }

            providedItems = provided.ToArray();
            return true;
        }
    }
}
