using System;
using Undying.Inventory;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// One slot of a bag. A value type: a slot read from a list must be written back after a change.
    /// </summary>
    [Serializable]
    public struct ItemSlot : IItemSlot
    {
        public ItemInfo item;
        public bool isLocked;
        private bool _isTempLocked;

        public ItemInfo Item => item;
        public int Count => item.count;
        public string ItemId => item.itemId;
        public float Endurance => item.endurance;

        /// <summary>
        /// Emptiness is judged by count alone.
        /// </summary>
        public bool IsEmpty => item.count == 0;

        bool IItemSlot.IsEmpty() => IsEmpty;

        public bool IsLocked => isLocked;
        public bool IsTempLocked => _isTempLocked;

        public bool IsAvailable()
        {
            return !IsLocked && !IsTempLocked;
        }

        public ItemInfo GetItem() => item;

        public string GetItemId() => item.itemId;

        public int GetCount() => item.count;

        public float GetEndurance() => item.endurance;

        public void SetItem(ItemInfo itemInfo)
        {
            item = itemInfo;
        }

        public void SetLock(bool value)
        {
            isLocked = value;
        }

        public void SetTempLock(bool value)
        {
            _isTempLocked = value;
        }
    }
}
