/*
 * Cooking recipe that yields its output item in a quantity set by the total item value placed in
 * the craft area. Each ingredient adds its item value times its count. Both the craft check and
 * the output count compare that total with totalValueNeed scaled by the material count rate,
 * working in tenths.
 */
using System;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying.Actor
{
    // 叫【FoodRecipeNew】是为了和一个数据类冲突，保持他原本Name不变
    [CreateAssetMenu(menuName = "Config/Cook/FoodRecipeNew")]
    public class FoodRecipe : CookRecipeBase
    {
        [SerializeField] private ItemDescription output;
        [SerializeField] private float totalValueNeed;

        public float TotalValueNeed => totalValueNeed;
        
        /// <summary>
        /// Lazy cache of a single unit of the output; ItemInfo.Null marks it as not built yet.
        /// </summary>
        private ItemInfo targetOutputCache = ItemInfo.Null;

        public override ItemInfo TargetOutput
        {
            get
            {
                if (targetOutputCache.Equals(ItemInfo.Null))
                {
                    targetOutputCache = ItemService.CreateItemInfo(output.ItemId, 1);
                }
                return targetOutputCache;
            }
        }

        /// <summary>
        /// Both sides are multiplied by 10 and truncated, so the comparison works to one decimal. A
        /// total of 4.99 gives 49 against a need of 5 at rate 1, which is 50, so it fails.
        /// </summary>
        public override bool CheckCanCraft(ItemInfo[] craftArea, float materialCountRate)
        {
            float areaTotalValue = GetCraftAreaTotalValue(craftArea);
            int areaValue = (int)(areaTotalValue * 10);
            return areaValue >= (int)(totalValueNeed * materialCountRate * 10);
        }

        public override ItemInfo GetOutput(ItemInfo[] craftArea, float materialCountRate)
        {
            var areaCount = GetCraftAreaTotalValue(craftArea);
            var craftAreaTotalValue = (int)(areaCount * 10);
            int needValue = (int)(totalValueNeed * materialCountRate * 10);
            
            // Output count is the whole number of needs covered: a total of 12.5, or 125, against
            // a need of 50 gives 2.5, truncated to 2.
            int outputCount = (int)((float)craftAreaTotalValue / needValue);
            return ItemService.CreateItemInfo(output.ItemId, outputCount);
        }

        /// <summary>
        /// Empty slots and items whose value is zero or negative add nothing to the total.
        /// </summary>
        private float GetCraftAreaTotalValue(ItemInfo[] craftArea)
        {
            float totalValue = 0;
            foreach (var itemInfo in craftArea)
            {
                if (itemInfo.Equals(ItemInfo.Null))
                {
                    continue;
                }
                ItemData itemData = ItemService.GetItemPrototypeByItemId(itemInfo.itemId);
                if (itemData._Itemvalue <= 0)
                {
                    continue;
                }
                totalValue += itemData._Itemvalue * itemInfo.count;
            }
            return totalValue;
        }

        public override ItemInfo GetBonusOutput(ItemInfo[] craftArea)
        {
            throw new NotImplementedException();
        }
    }
}
