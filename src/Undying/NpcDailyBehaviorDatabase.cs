/*
 * Indexes the NPC daily behavior entries set in the inspector by npc id. InitDatabase must run
 * before any query, because the dictionary starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC/NpcTimeBehaviourDatabase")]
    public class NpcDailyBehaviorDatabase : ScriptableObject
    {
        [SerializeField] private NpcIdAndBehavior[] configs;

        private Dictionary<string, NPCData_Behavior> _lookupDic = new Dictionary<string, NPCData_Behavior>(); 

        public void InitDatabase()
        {
            _lookupDic.Clear();

            // When npc ids repeat, the last entry is kept. A null id throws from the Dictionary.
            foreach (var c in configs)
            {
                _lookupDic[c.npcId] = c.behavior;
            }
        }
        
        public NPCData_Behavior GetNpcDailyBehaviorData(string npcId)
        {
            // Unknown ids return null.
            return _lookupDic.TryGetValue(npcId, out var result) ? result : null;
        }

        [System.Serializable]
        public class NpcIdAndBehavior
        {
            public string npcId;
            public NPCData_Behavior behavior;
        }
    }
}
