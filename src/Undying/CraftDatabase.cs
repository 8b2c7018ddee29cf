/*
 * Adds lookups over all craft records: food recipes for a platform level, and the first recipe
 * that produces a given item.
 */
using System.Linq;
using Undying.GameData;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Database/CraftDatabase")]
    public class CraftDatabase : GameDatabase<CraftDataAsset>
    {
        public CraftDataAsset[] GetAllFoodData(int level)
        {
            CraftDataAsset[] allData = GetAllData();
            string preFix = "craft_platform_food_";
            // Level 2 matches records whose platform list holds exactly craft_platform_food_2.
            return allData.Where((CraftDataAsset x) => x._platforms.Contains(preFix + level.ToString())).ToArray();
        }
        /// <summary>
        /// Returns the first match in database order, or null when no recipe makes the item.
        /// </summary>
        public CraftDataAsset GetCraftDataByItemId(string itemId)
        {
            CraftDataAsset[] allData = GetAllData();
            foreach (CraftDataAsset craftDataAsset in allData)
            {
                if (craftDataAsset.TargetItemContains(itemId))
                {
                    return craftDataAsset;
                }
            }
            return null;
        }
    }
}
