/*
 * A cooking recipe that turns dirty water in the craft area into potable water.
 */
using System;
using System.Linq;
using Undying.Item;

namespace Undying.Actor
{
    [UnityEngine.CreateAssetMenu(menuName = "Config/Cook/WaterRecipe")]
    public class WaterRecipe : CookRecipeBase
    {
        [UnityEngine.SerializeField]
        ItemDescription badItem;
        [UnityEngine.SerializeField]
        ItemDescription bonusItem;
        
        /// <summary>
        /// Filled lazily on the first read of TargetOutput; ItemInfo.Null marks it as not yet
        /// created.
        /// </summary>
        ItemInfo targetOutputCache = ItemInfo.Null;
        
        public override ItemInfo TargetOutput
        {
            get
            {
                if (targetOutputCache.Equals(ItemInfo.Null))
                {
                    targetOutputCache = Service.ItemService.CreateItemInfo("Item_Food_Water_Potable_T01");
                }

                return targetOutputCache;
            }
        }

        public override bool CheckCanCraft(ItemInfo[] craftArea, float materialCountRate)
        {
            // Craftable as soon as any dirty water stack is present, whatever its count.
            return craftArea.Any((x) => x.itemId == "Item_Material_Water_Dirty_T01");
        }

        public override ItemInfo GetOutput(ItemInfo[] craftArea, float materialCountRate)
        {
            // Counts of all dirty water stacks are summed; stacks of 3 and 2 give 5 potable water.
            int count = craftArea.Where((c) => c.itemId == "Item_Material_Water_Dirty_T01").Sum(c => c.count);
            return Service.ItemService.CreateItemInfo("Item_Food_Water_Potable_T01",count,100);
        }

        public override ItemInfo GetBonusOutput(ItemInfo[] craftArea)
        {
            // Same count as the normal output, with the item id swapped to bonusItem's.
            var bonusOutput = GetOutput(craftArea, 1);
            bonusOutput.itemId = bonusItem.ItemId;

            return bonusOutput;
        }
    }
}
