/*
 * Builds a new attribute list on each call by passing it through every handler in turn, so later
 * handlers see what earlier ones added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Collects an item's attributes from every handler, in handler order.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Item/ItemAttributeHandleCenter")]
    public class ItemAttributeHandleCenter : ScriptableObject
    {
        [SerializeField] private List<ItemPropertyHandlerBase> handlers = new List<ItemPropertyHandlerBase>();

        public List<ItemAttribute> GetAttributes(string itemId)
        {
            var attributes = new List<ItemAttribute>();
            foreach (var handler in handlers)
            {
                // Empty entries in the asset list are skipped instead of throwing.
                if (handler != null)
                {
                    handler.Handle(itemId, attributes);
                }
            }

            return attributes;
        }
    }
}
