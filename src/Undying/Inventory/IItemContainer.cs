/*
 * Sets the contract for item containers and gives default bodies for all members except
 * GetItemInfo and IsDirty. Lookup, listing and the emptiness check are built on
 * GetAllItemReference and GetItemInfo. GetAllItemReference yields nothing by default, so a
 * container that overrides neither looks empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using UnityEngine;

namespace Undying.Inventory
{
    /// <summary>
    /// Anything that holds item stacks that ItemReferences point into. The edits a container does
    /// not support log a warning and leave its items as they are.
    /// </summary>
    public interface IItemContainer
    {
        ItemInfo GetItemInfo(ItemReference itemRef);
        bool IsDirty { get; }

        ItemReference GetItemReference(Guid guid)
        {
            // References keep their guid as a string, so the Guid is compared by its ToString
            // form; with no match this returns the default ItemReference.
            var key = guid.ToString();
            return GetAllItemReference().FirstOrDefault(x => x.Guid == key);
        }

        void UpdateEndurance(uint timeStamp, float globalRate)
        {
        }

        void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            Debug.LogWarning($"{GetType().Name} does not change item endurance");
        }

        IEnumerable<ItemReference> GetAllItemReference()
        {
            return Array.Empty<ItemReference>();
        }

        void GetAllItemsNoAlloc(List<ItemInfo> list)
        {
            // The caller's list is cleared and refilled so it can be reused, and stacks with a
            // count of zero are left out.
            list.Clear();
            list.AddRange(GetAllItemReference().Select(GetItemInfo).Where(x => x.count > 0));
        }

        bool IsEmpty()
        {
            return !GetAllItemReference().Any(x => GetItemInfo(x).count > 0);
        }

        bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            // A reference counts as available when the item it resolves to has a non-empty id.
            return !string.IsNullOrEmpty(GetItemInfo(itemRef).itemId);
        }

        void SetItemEndurance(ItemReference itemRef, float endurance)
        {
            // The target value becomes a delta: setting endurance 30 to 80 passes +50 to
            // ChangeItemEndurance, whose default only logs a warning.
            ChangeItemEndurance(itemRef, endurance - GetItemInfo(itemRef).endurance);
        }

        void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            Debug.LogWarning($"{GetType().Name} does not change item counts");
        }

        void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            Debug.LogWarning($"{GetType().Name} does not set item time stamps");
        }

        void SetTempLock(string guid, bool lockState)
        {
            Debug.LogWarning($"{GetType().Name} does not lock items");
        }

        void SetMutablePropertyValue(ItemReference itemReference, string propertyKey, Property value)
        {
            Debug.LogWarning($"{GetType().Name} does not set item properties");
        }
    }
}
