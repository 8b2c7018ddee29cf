/*
 * Serializable raid setup that groups the items the player must hand in, the Yarn dialogue
 * references, the door area to open on success, and quest references.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    [System.Serializable]
    public class RaidData
    {
        public ItemDescription[] _targetItems;

        // Yarn 
        public YarnProgram _yarnProgram;
        public string _yarnTitle;
        public string _yarnTitle_CodyMain;

        // Door 
        public NPCRaidAreaBehaviour _raidArea;

        // task
        public QuestGraph _questGraph;
        public string _passTaskWhenTrigger;

        /// <summary>
        /// Does nothing when no raid area is assigned.
        /// </summary>
        public void RaidSuccess_Door()
        {
            if (_raidArea != null)
            {
                _raidArea.RaidSuccess();
            }
        }

        /// <summary>
        /// Builds one entry per target item, pairing its id with the player's current count and the
        /// required count, with no filtering. For example, if 3 are required and the player holds
        /// 1, the entry is (id, 1, 3). An empty array gives an empty list.
        /// </summary>
        public static List<ConsumeItemData> GetConsumeList(RaidData raidData)
        {
            var consumeList = new List<ConsumeItemData>();
            for (int i = 0; i < raidData._targetItems.Length; i++)
            {
                var count = raidData._targetItems[i].Count;
                var itemId = raidData._targetItems[i].ItemId;
                var playerItemCount = InventoryService.GetInventoryItemCount(itemId, null);
                {
                    consumeList.Add(new ConsumeItemData(itemId, playerItemCount, count));
                }
            }

            return consumeList;
        }
    }
}
