/*
 * Holds the saved contents of a storage spot as a list of ItemInfo entries and serves them through
 * the item container and resource point interfaces. Items are taken out either by id and count,
 * merging the removed units into one ItemInfo with averaged endurance, or by a reference guid that
 * removes one whole entry. Both paths mark emptied entries as ItemInfo.Null and then remove every
 * such entry. AddItem merges into the first entry with the same id, value and count queries sum
 * over entries, and UpdateEndurance decays food only after the spot is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Sirenix.OdinInspector;
using UnityEngine;
// ReSharper disable MemberCanBeMadeStatic.Global
namespace Undying.Actor
{
    [Serializable]
    public class StorageSpot : GameActor, IResourcePoint, IItemContainer
    {
        /// <summary>
        /// Entries are changed by reading one out, editing it and writing it back at the same
        /// index. ItemInfo.Null marks an entry for removal.
        /// </summary>
        public List<ItemInfo> savedItems = new List<ItemInfo>();
        public bool opened;
        public bool isFound;
        public bool enableRandom;
        public bool notIncludedInResourceInfo;
        public int maxItemCount;

        // IItemContainer
        public IEnumerable<ItemReference> GetAllItemReference()
        {
            // References are keyed by each entry's serializableGuid, the same value TryProvideItem
            // and GetItemInfo match against.
            return savedItems.Select(x => ItemReference.CreateItemReference(this, x.serializableGuid));
        }

        public bool TryProvideItem(string itemId, int count, out ItemInfo item)
        {
            item = ItemInfo.Null;

            var success = false;
            var itemList = new List<ItemInfo>();
            // Availability is checked before anything is removed, so a request for more than the
            // total leaves the list unchanged and returns false.
            if (GetCanProvideCount(itemId) >= count)
            {
                // for循环提取获取info
                for (var index = 0; index < savedItems.Count; index++)
                {
                    if (savedItems[index].itemId != itemId)
                        continue;

                    // needToTakeOut counts the single units still missing. For example, asking for
                    // 5 from entries of 3 and 4 takes 3 from the first and 2 from the second,
                    // leaving it at 2.
                    var needToTakeOut = count - itemList.Count;
                    if (needToTakeOut <= 0)
                        break;

                    var currentSlotItem = savedItems[index];

                    var takeOutCount = Math.Min(currentSlotItem.count, needToTakeOut);
                    for (var i = 0; i < takeOutCount; i++)
                        itemList.Add(ItemService.CreateItemInfo(itemId, 1, currentSlotItem.endurance));
                    currentSlotItem.count -= takeOutCount;
                    savedItems[index] = currentSlotItem.count == 0 ? ItemInfo.Null : currentSlotItem;
                }

                success = true;
            }
            // Runs even when the request failed, and also removes entries that were already equal
            // to ItemInfo.Null.
            savedItems.RemoveAll(x => x.Equals(ItemInfo.Null));

            if (success)
            {
                // result
                var endurance = itemList.Sum(x => x.endurance) / itemList.Count;
                item = ItemService.CreateItemInfo(itemId, itemList.Count, endurance);
                MarkDirty();
                return true;
            }
            return false;
        }

        public bool TryProvideItem(ItemReference itemRef, out ItemInfo item)
        {
            item = ItemInfo.Null;
            // Only the first entry with the matching guid is taken, whole and with its full count.
            // The result is true when such an entry was found.
            for (var index = 0; index < savedItems.Count; index++)
            {
                if (savedItems[index].serializableGuid == itemRef.Guid)
                {
                    item = savedItems[index];
                    savedItems[index] = ItemInfo.Null;
                    break;
                }
            }
            savedItems.RemoveAll(x => x.Equals(ItemInfo.Null));
            return !item.Equals(ItemInfo.Null);
        }

        public int GetCanProvideCount(string itemId)
        {
            var count = 0;
            foreach (var item in savedItems.Where(x => x.itemId == itemId))
                count += item.count;
            return count;
        }

        public bool TryReceiveItem(ItemInfo item, out ItemReference[] result)
        {
            throw new NotImplementedException();
        }

        public ItemInfo GetItemInfo(ItemReference itemRef)
        {
            for (var index = 0; index < savedItems.Count; index++)
            {
                if (savedItems[index].serializableGuid == itemRef.Guid)
                    return savedItems[index];
            }
            return ItemInfo.Null;
        }

        public ItemReference GetItemReference(Guid guid)
        {
            throw new NotImplementedException();
        }

        public void SetItemId(ItemReference itemRef, string itemId)
        {
            throw new NotImplementedException();
        }

        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
            // A closed spot skips decay entirely. Once opened, each food entry is replaced with
            // FreshnessService's decayed copy, and other items are left untouched.
            if (!opened)
                return;
            
            for (var index = 0; index < savedItems.Count; index++)
            {
                var currentItem = savedItems[index];
                var itemId = currentItem.itemId;
                if (CheckIsFood(itemId))
                {
                    var foodDecayInfo = FreshnessService.UpdateFoodDecay(currentItem, timeStamp, globalRate);
                    savedItems[index] = foodDecayInfo;
                }
            }
        }

        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
            throw new NotImplementedException();
        }

        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            throw new NotImplementedException();
        }

        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            throw new NotImplementedException();
        }

        public void SetMutableProperties(ItemReference itemRef, List<PropertyData> properties)
        {
            throw new NotImplementedException();
        }

        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            throw new NotImplementedException();
        }

        public int GetCanReceiveCount(string itemId)
        {
            throw new NotImplementedException();
        }

        public ItemInfo[] GetAllItem()
        {
            return savedItems.ToArray();
        }

        public void GetAllItemsNoAlloc(List<ItemInfo> list)
        {
            throw new NotImplementedException();
        }

        public void SetTempLock(string guid, bool lockState)
        {
            throw new NotImplementedException();
        }

        bool IItemContainer.IsEmpty()
        {
            throw new NotImplementedException();
        }

        public bool IsDirty { get; }

        public void ClearDirtyFlag()
        {
        }

        public void MarkDirty()
        {
        }

        public void SetMutablePropertyValue(ItemReference itemReference, string propertyKey, Property value)
        {
            throw new NotImplementedException();
        }

        public bool IncludedInResourceInfo => !notIncludedInResourceInfo;
        /// <summary>
        /// A null list counts as empty. IsFull sums unit counts rather than entries, so with
        /// maxItemCount 0 even an empty spot counts as full.
        /// </summary>
        public bool IsEmpty => savedItems == null || savedItems.Count == 0;
        public bool IsFull => savedItems.Sum(x => x.count) >= maxItemCount;


        public float CalculateTotalValue()
        {
            var itemDatabase = SingletonData.ItemDatabase;
            return CalculateTotalValue(itemDatabase);
        }

        /// <summary>
        /// Entries with an empty id are logged and skipped. Each other entry adds count times its
        /// prototype value, with negative values raised to 0; for example, 3 units at 20 and 2 at
        /// -5 give 60.
        /// </summary>
        public float CalculateTotalValue(ItemDatabase itemDatabase)
        {
            var costValue = 0f;
            foreach (var slotData in savedItems)
            {
                if (string.IsNullOrEmpty(slotData.itemId))
                {
                    LogService.LogError($"StorageSpot:{ActorIdHash}有SaveItem的ItemId的空");
                    continue;
                }
                var itemValue = Mathf.Max(itemDatabase.GetPrototype(slotData.itemId)._Itemvalue, 0);
                costValue += slotData.count * itemValue;
            }
            return costValue;
        }

        public void AddItem(ItemInfo itemInfo)
        {
            // 如果有指定id的则增加  否则新建
            for (var index = 0; index < savedItems.Count; index++)
            {
                var currentItem = savedItems[index];
                // Merges only into the first entry with a matching id, adding the count and
                // keeping that entry's endurance and guid. The incoming item's other fields are
                // dropped; a new id is appended as given.
                if (currentItem.itemId == itemInfo.itemId)
                {
                    currentItem.count += itemInfo.count;
                    savedItems[index] = currentItem;
                    return;
                }
            }
            savedItems.Add(itemInfo);
        }

        private bool CheckIsFood(string itemId)
        {
            // The prototype is looked up on every call, so UpdateEndurance does one lookup per
            // entry.
            var itemPrototypeModel = ItemService.GetItemPrototypeByItemId(itemId);
            return itemPrototypeModel.CheckExtType(ExtType.Food);
        }
    }
}
