using Undying.Item;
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
        /// Takes the materials of craftCount crafts of the recipe, only when all of them are there;
        /// providedItems holds what was taken.
        /// </summary>
        bool ProvideMaterials(string recipeId, int craftCount, out ItemInfo[] providedItems);
    }
}
