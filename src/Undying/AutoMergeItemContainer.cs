// AutoMergeItemContainer.cs

using System.Collections.Generic;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// Keeps a list of ItemInfo entries merged by itemId: adding an item whose id is already
    /// present adds its count to that entry instead of appending a new one.
    /// </summary>
    public class AutoMergeItemContainer
    {
        public IReadOnlyList<ItemInfo> Items => items;

        public void AddItem(ItemInfo itemToAdd)
        {
            for (var i = 0; i < items.Count; i++)
            {
                var itemInfo = items[i];
                if (itemInfo.itemId == itemToAdd.itemId)
                {
                    itemInfo.count += itemToAdd.count;
                    // The changed copy is written back so the sum reaches the list even when
                    // ItemInfo is a value type.
                    items[i] = itemInfo;
                    return;
                }
            }
            
            items.Add(itemToAdd);
        }
        private List<ItemInfo> items = new List<ItemInfo>();
    }
}
