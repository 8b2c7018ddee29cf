/*
 * Holds per-NPC daily friendship settings from the inspector and returns them by npc id once
 * InitDatabase has filled the lookup. Unknown ids give null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC/NpcDailyFriendshipDatabase")]
    public class NpcDailyFriendshipDatabase : ScriptableObject
    {
        [SerializeField]
        private NpcIdAndDailyFriendship[] configs;
        
        private Dictionary<string, DailyFriendship> _lookupDic = new(); 

        public void InitDatabase()
        {
            // Clearing first lets InitDatabase be called again without stale entries. When ids
            // repeat, the last config is kept.
            _lookupDic.Clear();

            foreach (var c in configs)
            {
                _lookupDic[c.npcId] = c.dailyFriendship;
            }
        }
        
        public DailyFriendship GetNpcDailyFriendship(string npcId)
        {
            return _lookupDic.TryGetValue(npcId, out var result) ? result : null;
        }

        [System.Serializable]
        public class NpcIdAndDailyFriendship
        {
            public string npcId;
            public DailyFriendship dailyFriendship;
        }

        /// <summary>
        /// Four day-count values kept exactly as entered; nothing in this file reads them.
        /// </summary>
        [System.Serializable]
        public class DailyFriendship
        {
            public int _dayDelta_Up_ToMaxLv;
            public int _dayDelta_Up;
            public int _dayDelta_Down_ToMinLv;
            public int _dayDelta_Down;
        }
    }
}
