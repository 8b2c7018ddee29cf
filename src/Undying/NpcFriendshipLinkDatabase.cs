/*
 * Maps npc ids to friendship links after InitDatabase, and answers whether one NPC appears in
 * another NPC's linked list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC/NpcFriendshipLinkDatabase")]
    public class NpcFriendshipLinkDatabase : ScriptableObject
    {
        [SerializeField]
        private NpcIdAndFriendshipLink[] configs;
        
        private Dictionary<string, NpcIdAndFriendshipLink> _lookupDic = new(); 

        public void InitDatabase()
        {
            _lookupDic.Clear();

            foreach (var c in configs)
            {
                _lookupDic[c.npcId] = c;
            }
        }
        
        /// <summary>
        /// Returns null for an unknown id, or when the stored link is null.
        /// </summary>
        public FriendshipLink GetFriendshipLinkData(string npcId)
        {
            return _lookupDic.TryGetValue(npcId, out var result) ? result.link : null;
        }

        /// <summary>
        /// Looks in npcB's links for npcA, so the answer depends on direction. A listed under B
        /// gives true even if B is not listed under A. An unknown npcB gives false.
        /// </summary>
        public bool CheckOnePersonIsFriendlyToAnotherPerson(string npcA, string npcB)
        {
            if (_lookupDic.TryGetValue(npcB, out var result) &&
                result.link.linkedNPCs.Contains(npcA))
            {
                return true;
            }
            return false;
        }

        [System.Serializable]
        public class NpcIdAndFriendshipLink
        {
            public string npcId;
            public FriendshipLink link;
        }
    }
}
