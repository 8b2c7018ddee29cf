/*
 * Values item lists for trading and swaps the trade slots of two bags. CalculateWorth sums each
 * item's trade value, scaled by endurance and by demand. Exchange opens both bags with
 * ChangeBegin, makes each bag give up everything in its last five slots, then makes each bag take
 * the other's items, and requires all ten trade slots to end empty; any failure or exception
 * restores both bags with Recover. ApplyTradeResult then copies slot contents from the trade bags
 * into the real bags.
 */
using System;
using System.Collections.Generic;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/TradeSystem", fileName = "New Trade System")]
    public class TradeSystem : ScriptableObject
    {
        /// <summary>
        /// Multiplier for items whose base type matches the demanded type; the default of 2 doubles
        /// their worth.
        /// </summary>
        public float tradeDemandTypeDelta = 2;

        /// <summary>
        /// Worth per item is Tradevalue, scaled by endurance / max endurance when the item tracks
        /// endurance, by tradeDemandTypeDelta when in demand, and then by count. For example, value
        /// 10 at 50/100 endurance and in demand, with count 3: 10 × 0.5 × 2 × 3 = 30.
        /// </summary>
        public float CalculateWorth(List<ItemInfo> items, BaseType demandType)
        {
            float value = 0;
            foreach (ItemInfo item in items)
            {
                ItemData itemData = ItemService.GetItemPrototypeByItemId(item.itemId);
                // An item that throws while being valued is logged and left out, and the rest
                // still count.
                try
                {
                    float worth = itemData.Tradevalue;
                    if (itemData.CheckWithEndurance())
                    {
                        worth *= (item.endurance / item.GetMaxEndurance());
                    }

                    if (itemData.BASETYPE == demandType)
                    {
                        worth *= tradeDemandTypeDelta;
                    }

                    value += worth * item.count;
                }
                catch
                {
                    Debug.Log("错误的" + item.itemId);
                }
            }

            return value;
        }

        public bool Exchange(Bag tradeBagA, Bag tradeBagB)
        {
            tradeBagA.ChangeBegin();
            tradeBagB.ChangeBegin();

            try
            {
                // The conditions short-circuit: when bag A fails to provide, bag B is never asked,
                // and Recover undoes whatever partial change was made.
                if (TryProvideTradeItems(tradeBagA, out var providedItemsA) &&
                    TryProvideTradeItems(tradeBagB, out var providedItemsB))
                {
                    if (TryReceiveAllTradeItems(tradeBagA, providedItemsB) &&
                        TryReceiveAllTradeItems(tradeBagB, providedItemsA))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }


            // Reached on any failed step or caught exception; success returns earlier and leaves
            // the changes in place.
            tradeBagA.Recover();
            tradeBagB.Recover();
            return false;
        }

        public static void ApplyTradeResult(Bag tradeBagA, Bag tradeBagB, Bag realBagA, Bag realBagB)
        {
            // Slot counts come from the real bags, so each trade bag must have at least as many
            // slots as its real bag.
            for (int i = 0; i < realBagA.SlotCount; i++)
            {
                realBagA.SetSlotItem(new ItemSlotReference(realBagA, i), tradeBagA.GetSlot(i).Item);
            }

            for (int i = 0; i < realBagB.SlotCount; i++)
            {
                realBagB.SetSlotItem(new ItemSlotReference(realBagB, i), tradeBagB.GetSlot(i).Item);
            }
        }

        private bool TryProvideTradeItems(Bag bag, out List<ItemInfo> providedItems)
        {
            providedItems = new List<ItemInfo>();
            // The last five slots are the trade slots; each non-empty slot gives up its whole
            // count.
            for (var i = bag.SlotCount - 5;
                 i < bag.SlotCount;
                 i++)
            {
                if (!bag.GetSlot(i).IsEmpty)
                {
                    if (bag.TryProvideItemAtSlot(new ItemSlotReference(bag, i), bag.GetSlot(i).Count,
                            out ItemInfo providedItem))
                    {
                        providedItems.Add(providedItem);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool TryReceiveAllTradeItems(Bag bag, List<ItemInfo> waitReceivedItems)
        {
            foreach (ItemInfo waitReceiveItem in waitReceivedItems)
            {
                if (!bag.TryReceiveItem(waitReceiveItem, out _))
                {
                    return false;
                }
            }

            // Received items must land outside the trade slots; a non-empty trade slot fails the
            // exchange, and Exchange then rolls both bags back.
            for (var i = bag.SlotCount - 5;
                 i < bag.SlotCount;
                 i++)
            {
                if (!bag.GetSlot(i).IsEmpty)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
