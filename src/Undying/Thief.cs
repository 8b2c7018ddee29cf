/*
 * Random event that raids every storage box in the AnLing_House_L1 level, then raises the
 * house-destroyed event. It takes items up to a value set by how often the house has been broken
 * into. Stolen ids and counts gather in lostItemsCache, which is rebuilt on each event and shared
 * across all boxes raided in it. At most three distinct item ids are taken per event.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Undying.Actor;
using Undying.EventBus;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Language = Undying.Language;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/RandomEvent/Thief")]
    public class Thief : RandomEventBase
    {
        //盗窃等级
        [SerializeField]
        private IntReference currentBrokenCount;

        //盗窃生效几率
        [SerializeField]
        private AnimationCurve stealChanceCurve;

        //盗窃生效以后的盗窃比例
        [SerializeField]
        private AnimationCurve stealRatioCurve;

        [SerializeField]
        private FixableObjectType fixableObjectType;

        [SerializeField]
        private StringConstant houseBeDestroyedEvent;

        /// <summary>
        /// Null until the first event; GetLostItems hands out this same dictionary.
        /// </summary>
        private Dictionary<string, int> lostItemsCache = null; // 缓存被盗物品

        public override string GetMessage()
        {
            return string.Format("从{0}进入盗窃", fixableObjectType);
        }

        public override void OnEvenHappen()
        {
            // 开始盗窃

            lostItemsCache = new Dictionary<string, int>(); // 初始化缓存

            // If the level is missing, nothing is stolen, but the event below still fires.
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var level))
            {
                level.ForEach((x =>
                {
                    if (x is HomeStorageBox storageBox)
                    {
                        RandomRemoveItems(storageBox);
                    }
                }));
            }

            EventBusSystem.Instance.Trigger(houseBeDestroyedEvent.Value);
        }


        public string GetEntrance()
        {
            return fixableObjectType.ToString();
        }

        public Dictionary<string, int> GetLostItems()
        {
            return lostItemsCache;
        }

        /// <summary>
        /// Sums count × prototype value, counting negative values as 0: 4 units worth 5 plus 2
        /// worth -1 give 20.
        /// </summary>
        private float CalculateTotalValue(HomeStorageBox storageBox)
        {
            float totalValue = 0;
            foreach (var slot in storageBox.slots)
            {
                var item = slot.Item;
                if (!item.Equals(ItemInfo.Null))
                {
                    var unitValue = Mathf.Max(ItemService.GetItemPrototypeByItemId(item.itemId)._Itemvalue, 0);
                    totalValue += item.count * unitValue;
                }
            }
            return totalValue;
        }

        private void RandomRemoveItems(HomeStorageBox storageBox)
        {
            var totalValue = CalculateTotalValue(storageBox);
            List<int> indieslist = new();
            List<int> cachedIndiesList = new();
            // Only slots whose prototype has both _Itemvalue and Tradevalue at or above 0 can be
            // stolen from.
            for (int i = 0; i < storageBox.slots.Count; i++)
            {
                var slot = storageBox.slots[i];
                if (!slot.IsEmpty())
                {
                    var itemdata = ItemService.GetItemPrototypeByItemId(slot.GetItemId());
                    if (itemdata._Itemvalue >= 0 && itemdata.Tradevalue >= 0)
                    {
                        cachedIndiesList.Add(i);
                    }
                }
            }
            cachedIndiesList.Sort((a, b) =>
            {
                var slotA = storageBox.slots[a];
                var slotB = storageBox.slots[b];
                var itemdataA = ItemService.GetItemPrototypeByItemId(slotA.GetItemId());
                var itemdataB = ItemService.GetItemPrototypeByItemId(slotB.GetItemId());
                return Comparer<int>.Default.Compare(itemdataA._Itemvalue, itemdataB._Itemvalue);
            });
            // One pool entry is added per unit, so a slot 2 holding 3 units adds 2, 2, 2, and
            // fuller stacks are more likely to be drawn.
            foreach (var i in cachedIndiesList)
            {
                var slot = storageBox.slots[i];
                for (int j = 0; j < slot.GetCount(); j++)
                {
                    indieslist.Add(i);
                }
            }
            // Value budget: with a total of 100 and a curve value of 0.3 at the current broken
            // count, theft stops once removed value reaches 30. The last unit taken may push past
            // it.
            var lostRatio = stealRatioCurve.Evaluate(currentBrokenCount.Value);
            var limit = totalValue * lostRatio;
            float currentRemovedValue = 0;

            // Draws without replacement: each pass removes its entry, so the loop also ends when
            // the pool is empty.
            while (currentRemovedValue < limit && indieslist.Count != 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, indieslist.Count);

                int slotIndex = indieslist[randomIndex];
                var item = storageBox.slots[slotIndex].GetItem();

                // Once three distinct ids are stolen, entries of any other id are dropped without
                // taking anything.
                if (lostItemsCache.Count >= 3 && !lostItemsCache.ContainsKey(item.itemId))
                {
                    indieslist.RemoveAt(randomIndex);
                    continue;
                }

                // One unit is taken per draw and its prototype value is added to the total. A
                // stack brought to 0 is replaced by ItemInfo.Null before being written back.
                if (item.count > 0)
                {
                    var itemdata = ItemService.GetItemPrototypeByItemId(item.itemId);
                    currentRemovedValue += itemdata._Itemvalue;
                    item.count -= 1;
                    AddToLostItemsCache(item.itemId, 1); // 更新缓存

                    if (item.count <= 0)
                    {
                        item = ItemInfo.Null;
                    }
                }
                storageBox.slots[slotIndex].SetItem(item);
                indieslist.RemoveAt(randomIndex);
            }
        }

        /// <summary>
        /// Adds count to an existing id's tally, or starts it at count.
        /// </summary>
        private void AddToLostItemsCache(string itemId, int count)
        {
            if (lostItemsCache.TryGetValue(itemId, out var currentCount))
            {
                lostItemsCache[itemId] = currentCount + count;
            }
            else
            {
                lostItemsCache[itemId] = count;
            }
        }
    }
}
