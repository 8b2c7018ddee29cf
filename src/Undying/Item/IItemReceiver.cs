using Undying.Inventory;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Takes items into its stock; result names the stacks the item went to.
    /// </summary>
    public interface IItemReceiver
    {
        /// <summary>
        /// A receiver with no stock of its own takes nothing.
        /// </summary>
        bool TryReceiveItem(ItemInfo item, out ItemReference[] result)
        {
            Debug.LogWarning($"{GetType().Name} does not take items");
            result = null;
            return false;
        }
    }
}
