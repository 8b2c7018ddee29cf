namespace Undying
{
    /// <summary>
    /// The counts the game keeps in its statistics (recorded by name).
    /// </summary>
    public enum StatisticalDataType
    {
        KillZombieNum,
        KillNpcNum,
        TotalCraftNum,
        TotalCraftWeaponNum,
        TotalCraftFoodNum,
        TotalCraftWaterNum,
        TotalCraftDrugNum,
        CollectGasNum,
        CollectWaterNum,
        CollectMushroomNum,
        CollectWildGreensNum,
        CollectHerbNum,
        CollectScrapsNum,
        CutDownTreeNum,
        GetSymptomNum,
        HealSymptomNum,
        FinishedDungeonEventsNum,
    }
}
