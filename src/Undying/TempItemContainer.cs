/*
 * Holds items in memory, keyed by the string form of each item's guid, behind the item container
 * interface. AddItem stamps the given guid onto the item and stores it, and the lookups turn those
 * keys back into references to this same container. The five change methods all go through Edit,
 * which checks the reference, applies one change, removes an item whose count ends at zero or
 * below, and sets IsDirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Inventory;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A container that lives only in memory, for items that need a reference without being in any
    /// bag, such as the weapon a character is given to hold.
    /// </summary>
    public class TempItemContainer : IItemContainer
    {
        /// <summary>
        /// Keyed by strings, so Guid lookups call ToString while ItemReference lookups use the
        /// reference's Guid string directly.
        /// </summary>
        private readonly Dictionary<string, ItemInfo> _items = new Dictionary<string, ItemInfo>();

        public bool IsDirty { get; private set; }

        /// <summary>
        /// Stores item under guid, which becomes the item's own guid.
        /// </summary>
        public void AddItem(Guid guid, ItemInfo item)
        {
            // Overwrites any guid the item already had, and an item stored under the same guid is
            // replaced rather than merged.
            item.serializableGuid = guid.ToString();
            _items[item.serializableGuid] = item;
            IsDirty = true;
        }

        /// <summary>
        /// A reference to the first item held, or ItemReference.Null when it holds none.
        /// </summary>
        public ItemReference GetOneItemItemReference()
        {
            // Returns on the first key reached, so which item comes back follows the dictionary's
            // enumeration order, which is not specified.
            foreach (var guid in _items.Keys)
            {
                return ItemReference.CreateItemReference(this, guid);
            }

            return ItemReference.Null;
        }

        public ItemInfo GetItemInfo(ItemReference itemRef)
        {
            return itemRef.Guid != null && _items.TryGetValue(itemRef.Guid, out var item) ? item : ItemInfo.Null;
        }

        public ItemReference GetItemReference(Guid guid)
        {
            return _items.ContainsKey(guid.ToString()) ? ItemReference.CreateItemReference(this, guid) : ItemReference.Null;
        }

        public IEnumerable<ItemReference> GetAllItemReference()
        {
            // ToArray takes a snapshot, so callers can edit or remove items while going through
            // the result.
            return _items.Keys.Select(x => ItemReference.CreateItemReference(this, x)).ToArray();
        }

        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            return itemRef.Guid != null && _items.ContainsKey(itemRef.Guid);
        }

        private void Edit(ItemReference itemRef, Func<ItemInfo, ItemInfo> edit)
        {
            // A reference with a null or unknown guid is ignored and leaves IsDirty unchanged.
            if (!CheckItemReferenceAvailable(itemRef))
            {
                return;
            }

            var item = edit(_items[itemRef.Guid]);
            // The count is checked after every kind of edit, so even an endurance change on an
            // item whose count is 0 removes it.
            if (item.count <= 0)
            {
                _items.Remove(itemRef.Guid);
            }
            else
            {
                _items[itemRef.Guid] = item;
            }

            IsDirty = true;
        }

        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            Edit(itemRef, x =>
            {
                x.SetEndurance(x.endurance + enduranceDelta);
                return x;
            });
        }

        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
            Edit(itemRef, x =>
            {
                x.SetEndurance(endurance);
                return x;
            });
        }

        /// <summary>
        /// An item whose count reaches zero leaves the container.
        /// </summary>
        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            Edit(itemRef, x =>
            {
                // With count 1 and delta -3 the count becomes 0 rather than -2, so Edit then
                // removes the item.
                x.count = Mathf.Max(0, x.count + countDelta);
                return x;
            });
        }

        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            Edit(itemRef, x =>
            {
                x.timeStamp = timeStamp;
                return x;
            });
        }

        public void SetMutablePropertyValue(ItemReference itemReference, string propertyKey, Property value)
        {
            Edit(itemReference, x =>
            {
                x.SetMutablePropertyValue(propertyKey, value);
                return x;
            });
        }
    }
}
