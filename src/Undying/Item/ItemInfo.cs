using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// One stack of items as it is stored: the item id, how many, endurance, the guid naming the
    /// stack and the mutable properties. A value type, so a changed copy must be written back.
    /// </summary>
    [Serializable]
    public struct ItemInfo : IEquatable<ItemInfo>
    {
        public static readonly ItemInfo Null = new ItemInfo();

        public string itemId;
        public int count;
        public float endurance;
        public string serializableGuid;
        public uint timeStamp;
        public QualityType qualityType;
        public List<PropertyData> mutableProperties;

        /// <summary>
        /// The stack's guid; Guid.Empty when it has none or it is not a guid.
        /// </summary>
        public Guid Guid => Guid.TryParse(serializableGuid, out var guid) ? guid : Guid.Empty;

        /// <summary>
        /// An item is available when it names an item and holds at least one unit.
        /// </summary>
        public bool CheckAvailable()
        {
            return !string.IsNullOrEmpty(itemId) && count > 0;
        }

        /// <summary>
        /// Gives the stack a new guid, so it is told apart from the stack it was split from.
        /// </summary>
        public void RefreshGuid()
        {
            serializableGuid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Endurance is kept between zero and the item's max endurance.
        /// </summary>
        public void SetEndurance(float value)
        {
            endurance = Mathf.Clamp(value, 0, this.GetMaxEndurance());
        }

        public Property GetMutablePropertyValue(string key)
        {
            return TryGetMutablePropertyValue(key, out var value) ? value : null;
        }

        public bool TryGetMutablePropertyValue(string key, out Property value)
        {
            if (mutableProperties != null)
            {
                foreach (var property in mutableProperties)
                {
                    if (property.key == key)
                    {
                        value = property.value;
                        return true;
                    }
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Replaces the value under key, or adds the key when the item has no such property yet.
        /// </summary>
        public void SetMutablePropertyValue(string key, Property value)
        {
            if (mutableProperties == null)
            {
                mutableProperties = new List<PropertyData>();
            }

            foreach (var property in mutableProperties)
            {
                if (property.key == key)
                {
                    property.value = value;
                    return;
                }
            }

            mutableProperties.Add(new PropertyData() { key = key, value = value });
        }

        /// <summary>
        /// Two infos are equal when they hold the same stack; a null and an empty id or guid count as
        /// the same.
        /// </summary>
        public bool Equals(ItemInfo other)
        {
            return string.IsNullOrEmpty(itemId) == string.IsNullOrEmpty(other.itemId)
                   && (string.IsNullOrEmpty(itemId) || itemId == other.itemId)
                   && count == other.count
                   && endurance.Equals(other.endurance)
                   && (serializableGuid ?? string.Empty) == (other.serializableGuid ?? string.Empty)
                   && timeStamp == other.timeStamp;
        }

        public override bool Equals(object obj)
        {
            return obj is ItemInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(itemId ?? string.Empty, count, serializableGuid ?? string.Empty);
        }

        public static bool operator ==(ItemInfo a, ItemInfo b) => a.Equals(b);

        public static bool operator !=(ItemInfo a, ItemInfo b) => !a.Equals(b);
    }
}
