/*
 * Declares a planting plot or fish cage as an ICraftInfoProvider. It exposes its level,
 * interaction ids and tool cost, flags for each stage from reclaiming to harvest, and water and
 * growth progress. A worker drives Start, Finish and Fail calls for reclaim and plant, while
 * harvest has only Start and Finish.
 */
using System.Collections.Generic;
using Undying.Actor;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A plot or cage where the team reclaims, plants, waters and harvests.
    /// </summary>
    public interface IPlantPlatformBehaviour : ICraftInfoProvider
    {
        GameObject Entity { get; }
        Transform Anchor { get; }
        PlantPlatformType PlatformType { get; }
        string PlantPlatformTitle { get; }
        string NoSeedTerm { get; }
        int Level { get; }
        int MaxLevel { get; }
        bool IsFishCage { get; }
        string PlantInteractId { get; }
        string HarvestInteractId { get; }
        string ReclaimInteractId { get; }
        string WateringInteractId { get; }
        string ToolItemId { get; }
        float ToolEnduranceCost { get; }
        float WateringValue { get; }
        List<PlantData> PlantDatas { get; }
        bool NeedReclaim { get; }
        bool HasReclaim { get; }
        bool CanReclaim { get; }
        bool Plantable { get; }
        bool Planted { get; }
        bool HasCrop { get; }
        bool Harvestable { get; }
        bool NeedWater { get; }
        bool LackWater { get; }
        /// <summary>
        /// PlantProgress has a setter, so code outside the platform can change growth directly.
        /// </summary>
        float PlantProgress { get; set; }
        ItemInfo[] CropItems { get; }
        ICraftOption[] GetPlantOptions();
        float GetNeedWaterCount();
        void AddWater(float wateringValue);
        void PlayerStartReclaim(IWorker player);
        void PlayerReclaimFinish();
        void PlayerReclaimFail();
        void PlayerStartPlant(IWorker player);
        void PlayerPlantFinish(string plantId, int seedCount);
        void PlayerPlantFail();
        void PlayerStartHarvest(IWorker player);
        void PlayerHarvestFinish();

        /// <summary>
        /// The default body returns HarvestInteractId, so implementers that do not override it give
        /// the same id through both members.
        /// </summary>
        string GetHarvestInteractId()
        {
            return HarvestInteractId;
        }
    }
}
