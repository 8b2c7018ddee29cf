/*
 * Holds an asset-authored list of items, each with a fraction from 0 to 1, and serves lookups by
 * string item ID. InitDatabase rebuilds the dictionary from the serialized list. GetData only sees
 * entries added by the most recent InitDatabase call, so that call has to come first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Item/CodyPressureItemDatabase")]
    public class CodyPressureItemDatabase : ScriptableObject
    {
        [Serializable]
        public class CodyPressureItem
        {
            public ItemId itemId;
            [Range(0, 1)]
            public float percent;
        }

        [SerializeField]
        private List<CodyPressureItem> codyPressureItems = new List<CodyPressureItem>();
        private Dictionary<string, CodyPressureItem> _lookupDic = new Dictionary<string, CodyPressureItem>();

        public void InitDatabase()
        {
            // The dictionary is not a serialized field, so it is recreated here if it is missing.
            if (_lookupDic == null)
            {
                _lookupDic = new Dictionary<string, CodyPressureItem>();
            }

            _lookupDic.Clear();
            foreach (var item in codyPressureItems)
            {
                // If two entries share an item ID, the later one in the list replaces the earlier
                // one.
                _lookupDic[item.itemId.StringItemId] = item;
            }
        }

        public CodyPressureItem GetData(string itemId)
        {
            // An unknown ID returns null, while a null ID throws from Dictionary.TryGetValue.
            if (_lookupDic.TryGetValue(itemId, out CodyPressureItem prototype))
            {
                return prototype;
            }

            return null;
        }
    }
}
