/*
 * Maps item ids to blueprint ids. Pairs edited in the inspector are copied into a string
 * dictionary by InitDatabase, which must run before GetBlueprintId so that lookups see the current
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Item/BlueprintDatabase")]
    public class BlueprintDatabase : ScriptableObject
    { 
        [System.Serializable]
        public class BlueprintItem
        {
            public ItemId itemId;
            public string blueprintId;
        }
        
        [SerializeField] List<BlueprintItem> blueprintItems = new List<BlueprintItem>();

        private Dictionary<string, string> _lookupDic = new Dictionary<string, string>();

        public void InitDatabase()
        {
            if (_lookupDic == null)
            {
                _lookupDic = new();
            }
            _lookupDic.Clear();
            foreach (var bi in blueprintItems)
            {
                // A later entry with the same item id overwrites an earlier one, so the last pair
                // in the list wins.
                _lookupDic[bi.itemId.StringItemId] = bi.blueprintId;
            }
        }
        
        public string GetBlueprintId(string itemId)
        {
            // An unknown id returns null instead of throwing, but a null itemId makes TryGetValue
            // throw.
            if (_lookupDic.TryGetValue(itemId, out var blueprintId))
            {
                return blueprintId;
            }

            return null;
        }
    }
}
