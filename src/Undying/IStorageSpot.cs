using System;
using System.Collections.Generic;
using Undying.Inventory;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A place in the world holding items to be searched; it may have to be opened first.
    /// </summary>
    public interface IStorageSpot
    {
        GameObject Entity { get; }
        Transform GetTransform();
        bool NeedOpen { get; }
        bool Opened { get; }
        bool IsEmpty { get; }
        event Action OnOpened;
        event Action OnClosed;
        void Open();
        ItemInfo[] GetAllItem();
        IEnumerable<ItemReference> GetAllItemReference();
        bool TryProvideItem(string itemId, int count, out ItemInfo item);
    }
}
