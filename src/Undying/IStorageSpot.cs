using System;
using Undying.Inventory;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A place in the world holding items to be searched; it may have to be opened first.
    /// </summary>
    public interface IStorageSpot : IItemContainer
    {
        GameObject Entity { get; }
        Transform GetTransform();
        bool NeedOpen { get; }
        bool Opened { get; }
        event Action OnOpened;
        event Action OnClosed;
        void Open();
        ItemInfo[] GetAllItem();
        bool TryProvideItem(string itemId, int count, out ItemInfo item);
    }
}
