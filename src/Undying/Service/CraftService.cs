/*
 * Static entry point for crafting. The power-cost query forwards to a delegate that must be
 * assigned before use, while unlocking a blueprint calls the GameWorldBase singleton directly.
 */
using System;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.World;

namespace Undying.Service
{
    public static class CraftService
    {
        public static Func<string, int, float> GetCraftPowerCostImpl;

        public static float GetCraftPowerCost(string recipeId, int craftCount)
        {
            return GetCraftPowerCostImpl(recipeId, craftCount);
        }

        public static void AddBlueprint(string craftId)
        {
            GameWorldBase.Instance.AddBlueprint(craftId);
        }
    }
}
