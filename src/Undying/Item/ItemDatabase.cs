using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Every item prototype, looked up by item id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/ItemDatabase")]
    public class ItemDatabase : ScriptableObject
    {
        [SerializeField] private List<ItemData> items = new List<ItemData>();

        private Dictionary<string, ItemData> _itemDic;

        /// <summary>
        /// The ids of the database last initialised.
        /// </summary>
        public static string[] ItemIds { get; private set; } = Array.Empty<string>();

        public void InitDatabase()
        {
            _itemDic = new Dictionary<string, ItemData>();
            foreach (var item in items)
            {
                if (item != null && !string.IsNullOrEmpty(item.GetItemId()))
                {
                    _itemDic[item.GetItemId()] = item;
                }
            }

            ItemIds = _itemDic.Keys.ToArray();
        }

        /// <summary>
        /// Null for an unknown or empty id.
        /// </summary>
        public ItemData GetPrototype(string itemId)
        {
            if (_itemDic == null)
            {
                InitDatabase();
            }

            return itemId != null && _itemDic.TryGetValue(itemId, out var data) ? data : null;
        }

        public ItemData[] GetAllItems() => items.ToArray();
    }
}
