using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A cooking platform: workers join and leave, recipes cook food or clean water over time and
    /// may cost power and fuel.
    /// </summary>
    public interface ICookPlatform
    {
        GameObject GameObject { get; }
        Transform AnlingAnchor { get; }
        Transform CodyAnchor { get; }
        Vector3 DropCenter { get; }
        bool CanCostPower { get; }
        string CraftingRecipeId { get; set; }
        void OpenCookPlatform();
        void CloseCookPlatform();
        void MainWorkerJoin(IWorker worker, int craftCount, bool isUpgrade = false, bool _isCleanWater = false);
        void MainWorkerExit();
        void PartnerWorkerJoin(IWorker worker);
        void SetProgress(float value);
        void CostPower(float value);
        float GetCraftDuration(string recipeId, int craftCount, bool costPower = false);
        float GetCraftPowerCost(string recipeId, int craftCount);
        ItemMaterial[] GetMaterialsCost(bool includeFuel);
        ItemInfo[] GetOutput(string craftId, int craftCount = 1);

        /// <summary>
        /// What the items put in make now; percentage is the share of the recipe's materials they
        /// cover.
        /// </summary>
        ItemInfo GetOutput(out float percentage);
        void CookFoodSuccess();
        void CookWaterSuccess();
    }
}
