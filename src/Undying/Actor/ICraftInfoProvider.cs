using Undying.Item;

namespace Undying.Actor
{
    /// <summary>
    /// What a crafting screen asks of a bench: its materials, durations, power and the player's
    /// craft request.
    /// </summary>
    public interface ICraftInfoProvider
    {
        BenchType GetBenchType { get; }
        bool CanCostPower { get; }
        bool HasPower { get; }
        bool InfinitePower { get; }
        float RemainingPower { get; }
        ItemInfo[] GetMaterials(string recipeId, int craftCount);
        bool CheckMaterialsEnough(string recipeId, int craftCount);
        int GetHaveMaterialCount(string itemId);
        float GetCraftDuration(string recipeId, int craftCount, bool costPower = false);
        float GetCraftPowerCost(string recipeId, int craftCount);
        CraftResult HandlePlayerCraft(MemberType role, ICraftOption craftOption, int craftCount, bool usePwr, out string failReason);
    }
}
