using System;
using Undying.Item;
using UnityEngine;

namespace Undying.Inventory
{
    /// <summary>
    /// Names one stack by its container and guid. Reads and edits go through the container, so the
    /// reference stays right while the stack moves inside it; once the stack leaves, it is no
    /// longer valid.
    /// </summary>
    [Serializable]
    public struct ItemReference : IEquatable<ItemReference>
    {
        public static readonly ItemReference Null = new ItemReference();

        private IItemContainer _container;
        private string _guid;

        public IItemContainer Container => _container;
        public string Guid => _guid;

        public static ItemReference CreateItemReference(IItemContainer container, string guid)
        {
            return new ItemReference { _container = container, _guid = guid };
        }

        public static ItemReference CreateItemReference(IItemContainer container, Guid guid)
        {
            return CreateItemReference(container, guid.ToString());
        }

        public ItemInfo GetItemInfo()
        {
            return _container == null || string.IsNullOrEmpty(_guid) ? ItemInfo.Null : _container.GetItemInfo(this);
        }

        public ItemInfo Item => GetItemInfo();
        public string ItemId => GetItemInfo().itemId;
        public int Count => GetItemInfo().count;
        /// <summary>
        /// Endurance in whole points, rounded up, so only a fully worn item reads 0.
        /// </summary>
        public int Endurance => Mathf.CeilToInt(GetItemInfo().endurance);

        /// <summary>
        /// True while the container still holds a stack with this guid.
        /// </summary>
        public bool IsValid()
        {
            if (_container == null || string.IsNullOrEmpty(_guid))
            {
                return false;
            }

            return _container.CheckItemReferenceAvailable(this) && GetItemInfo().count > 0;
        }

        public void ChangeCount(int countDelta) => _container.ChangeItemCount(this, countDelta);

        public void ChangeEndurance(float enduranceDelta) => _container.ChangeItemEndurance(this, enduranceDelta);

        public void SetEndurance(float endurance) => _container.SetItemEndurance(this, endurance);

        public void SetTimeStamp(uint timeStamp) => _container.SetItemTimeStamp(this, timeStamp);

        /// <summary>
        /// Temp-locks the slot holding the stack, so it is skipped when items are stored or taken.
        /// </summary>
        public void Lock() => _container.SetTempLock(_guid, true);

        public void Unlock() => _container.SetTempLock(_guid, false);

        public Property GetMutablePropertyValue(string key) => GetItemInfo().GetMutablePropertyValue(key);

        public bool TryGetMutablePropertyValue(string key, out Property value)
        {
            return GetItemInfo().TryGetMutablePropertyValue(key, out value);
        }

        public void SetMutablePropertyValue(string key, Property value)
        {
            _container.SetMutablePropertyValue(this, key, value);
        }

        public bool Equals(ItemReference other)
        {
            return _container == other._container && (_guid ?? string.Empty) == (other._guid ?? string.Empty);
        }

        public override bool Equals(object obj) => obj is ItemReference other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(_container, _guid ?? string.Empty);

        public static bool operator ==(ItemReference a, ItemReference b) => a.Equals(b);

        public static bool operator !=(ItemReference a, ItemReference b) => !a.Equals(b);
    }
}
