// DynamicLootItems.cs

using System.Collections.Generic;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Unity component that collects loot items, merging entries with the same itemId through an
    /// AutoMergeItemContainer and exposing them read-only.
    /// </summary>
    public class DynamicLootItems : MonoBehaviour
    {
        public IReadOnlyList<ItemInfo> Items => _container.Items;

        public void AddItem(ItemInfo item)
        {
            _container.AddItem(item);
        }
        
        private readonly AutoMergeItemContainer _container = new AutoMergeItemContainer();
    }
}
