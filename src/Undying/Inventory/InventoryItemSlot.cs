/*
 * Value-type inventory slot that wraps an ItemInfo with a permanent lock, a temporary lock and an
 * unlock flag. A slot is available only when neither lock is set, and a zero item count means
 * empty whatever its itemId. Free space is the item prototype's stack count minus the held count.
 * Because this is a struct, setters change only the copy they are called on.
 */
using System;
using UnityEngine;

using Undying.Item;
using Undying.Service;

namespace Undying.Inventory
{
    [Serializable]
    public struct InventoryItemSlot : IEquatable<InventoryItemSlot>, IItemSlot
    {
        /// <summary>
        /// All fields take their default values: no item data, and all flags false.
        /// </summary>
        public static InventoryItemSlot Null = new InventoryItemSlot();

        public ItemInfo item;
        public bool canUnlock;
        public bool isLocked;
        private bool _isTempLocked;

        public bool Equals(InventoryItemSlot other)
        {
            // Compares the item, the temporary lock and canUnlock.
            return item.Equals(other.item) && IsTempLocked == other.IsTempLocked && canUnlock == other.canUnlock;
        }

        public bool IsLocked => isLocked;
        public bool IsTempLocked => _isTempLocked;

        public bool IsAvailable()
        {
            return !IsLocked && !IsTempLocked;
        }

        public string GetItemId()
        {
            return item.itemId;
        }

        public int GetCount()
        {
            return item.count;
        }

        public float GetEndurance()
        {
            return item.endurance;
        }
        
        public ItemInfo GetItem()
        {
            return item;
        }

        public void SetItem(ItemInfo itemInfo)
        {
            item = itemInfo;
        }

        public bool IsEmpty()
        {
            return item.count == 0;
        }

        public int GetFreeSpaceToStore()
        {
            // Example: stack count 20 with 15 held gives 5, and with 25 held gives 0.
            int count = ItemService.GetItemPrototypeByItemId(item.itemId).GetStackCount();
            if (count - item.count < 0)
            {
                return 0;
            }
            return count - item.count;
        }
        
        public ItemInfo Item => item;
        public int Count => item.count;

        /// <summary>
        /// On a copy of the slot, such as one read from a list element, this changes only that
        /// copy.
        /// </summary>
        public void SetTempLock(bool value)
        {
            _isTempLocked = value;
        }

        public void SetLock(bool value)
        {
            isLocked = value;
        }
    }
}
