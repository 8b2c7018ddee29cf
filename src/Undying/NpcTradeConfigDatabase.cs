/*
 * Keys NPCWholeCycleTradeConfig entries by configId in InitDatabase and returns them by id, or
 * null when an id is missing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC/NpcTradeConfigDatabase")]
    public class NpcTradeConfigDatabase : ScriptableObject
    {
        [SerializeField]
        NPCWholeCycleTradeConfig[] configs;
        
        private Dictionary<string, NPCWholeCycleTradeConfig> _lookUpDic = new Dictionary<string, NPCWholeCycleTradeConfig>();

        public void InitDatabase()
        {
            // The lookup is not serialized, so it stays empty until InitDatabase runs. When ids
            // repeat, the last entry is kept.
            _lookUpDic.Clear();

            foreach (var c in configs)
            {
                _lookUpDic[c.configId] = c;
            }
        }

        public NPCWholeCycleTradeConfig GetTradeConfigData(string configId)
        {
            return _lookUpDic.TryGetValue(configId, out var result) ? result : null;
        }
    }
}
