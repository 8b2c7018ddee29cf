using System.Collections.Generic;
using System.Linq;
using Undying.Inventory;
using Undying.Service;

namespace Undying.Item
{
    /// <summary>
    /// Gives items out of its stock. The defaults work over the references the provider lists, so
    /// a provider that lists none gives nothing.
    /// </summary>
    public interface IItemProvider
    {
        IEnumerable<ItemReference> GetAllItemReference()
        {
            return System.Array.Empty<ItemReference>();
        }

        int GetCanProvideCount(string itemId)
        {
            return GetAllItemReference().Select(x => x.GetItemInfo()).Where(x => x.itemId == itemId).Sum(x => x.count);
        }

        /// <summary>
        /// Takes count units of itemId, only when the provider holds that many; the units come back
        /// merged as one stack.
        /// </summary>
        bool TryProvideItem(string itemId, int count, out ItemInfo item)
        {
            item = ItemInfo.Null;
            if (count <= 0 || GetCanProvideCount(itemId) < count)
            {
                return false;
            }

            var stillNeed = count;
            var enduranceSum = 0f;
            foreach (var itemRef in GetAllItemReference().Where(x => x.ItemId == itemId).ToArray())
            {
                var take = System.Math.Min(itemRef.Count, stillNeed);
                enduranceSum += itemRef.GetItemInfo().endurance * take;
                itemRef.ChangeCount(-take);
                stillNeed -= take;
                if (stillNeed == 0)
                {
                    break;
                }
            }

            item = ItemService.CreateItemInfo(itemId, count, enduranceSum / count);
            return true;
        }

        /// <summary>
        /// Takes the whole stack the reference names.
        /// </summary>
        bool TryProvideItem(ItemReference itemRef, out ItemInfo item)
        {
            item = itemRef.GetItemInfo();
            if (!itemRef.IsValid())
            {
                item = ItemInfo.Null;
                return false;
            }

            itemRef.ChangeCount(-item.count);
            return true;
        }
    }
}
