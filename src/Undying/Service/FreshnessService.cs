/*
 * Ages an item's endurance by the time elapsed since its stored timestamp, scaled by the
 * prototype's hourly reduce rate. An item that fully decays is swapped for its next item. The
 * private overloads apply this to one reference or to every reference of a provider, and write
 * back only the resulting endurance.
 */
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying.Service
{
    public static class FreshnessService
    {
        private static void UpdateFreshness(ItemReference item, uint nowTime)
        {
            var itemInfo = item.GetItemInfo();
            var endurance = UpdateFoodDecay(itemInfo, nowTime, 1f);
            item.SetEndurance(endurance.endurance);
        }

        private static void UpdateFreshness(IItemProvider provider, uint nowTime)
        {
            foreach (ItemReference itemReference in provider.GetAllItemReference())
            {
                UpdateFreshness(itemReference, nowTime);
            }
        }

        public static Item.ItemInfo UpdateFreshnessCommon(uint nowTime, Item.ItemInfo itemInfo)
        {
            return UpdateFoodDecay(itemInfo, nowTime, 1f);
        }

        public static Item.ItemInfo UpdateFoodDecay(Item.ItemInfo itemInfo, uint nowTime, float rateFactor)
        {
            if (!itemInfo.CheckAvailable())
            {
                return itemInfo;
            }

            // A zero timestamp marks an item that has never been timed: the first call only stamps
            // it, so decay counts from now.
            if (itemInfo.timeStamp == 0u)
            {
                itemInfo.timeStamp = nowTime;
                return itemInfo;
            }

            if (string.IsNullOrEmpty(itemInfo.itemId))
            {
                return itemInfo;
            }

            if (ItemService.GetItemPrototypeByItemId(itemInfo.itemId) == null)
            {
                return itemInfo;
            }

            var itemData = ItemService.GetItemPrototypeByItemId(itemInfo.itemId);

            if (itemData == null)
            {
                return itemInfo;
            }

            if (itemData.CheckWithEndurance())
            {
                // Both times are unsigned, so without this guard an earlier clock would wrap the
                // subtraction into a huge elapsed time.
                if (nowTime < itemInfo.timeStamp)
                {
                    return itemInfo;
                }

                uint timeDiff = nowTime - itemInfo.timeStamp;
                int deltaValuePerHour = -itemData._Endurance_Reduce_Rate;
                // Example: 7200 seconds elapsed, rate 5 and factor 1 give 2 hours times -5, so
                // endurance drops by 10.
                float deltaValue = ((float)timeDiff / 3600f) * deltaValuePerHour * rateFactor;
                itemInfo.endurance += deltaValue;
                itemInfo.endurance =
                    Mathf.Clamp(itemInfo.endurance, 0f, ItemService.GetMaxEndurance(itemInfo));
                itemInfo.timeStamp = nowTime;
                // Endurance clamped to exactly zero means the item spoils into its _Next_Item,
                // with the same count and endurance 100.
                if (itemInfo.endurance == 0f)
                {
                    itemInfo = ItemService.CreateItemInfo(itemData._Next_Item, itemInfo.count, 100f);
                }
            }

            return itemInfo;
        }
    }
}
