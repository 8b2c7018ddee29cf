/*
 * A data row for a dungeon trader at a location and level, with a minimum and maximum trade item
 * count and a weighted list of trade groups. The groups arrive as a packed string in
 * tradeGroupRandomList. PostImport converts that string to TradeGroups, replacing any previous
 * array.
 */
using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// An id paired with an integer weight, filled by DungeonTrader.PostImport.
    /// </summary>
    [Serializable]
    public class TradeGroup
    {
        public string id;
        public int weight;
    }

    [Serializable]
    public class DungeonTrader
    {
        [SerializeField] private string traderIndex;
        [SerializeField] private string location;
        [SerializeField] private string levelId;
        [SerializeField] private int tradeItemMin;

        [SerializeField] [HideInInspector]
        private string tradeGroupRandomList;

        [SerializeField] private int tradeItemMax;
        [SerializeField] private TradeGroup[] tradeGroups;

        public string TraderIndex { get => traderIndex; set => traderIndex = value; }
        public string Location { get => location; set => location = value; }
        public string LevelId { get => levelId; set => levelId = value; }
        public string TradeGroupRandomList { get => tradeGroupRandomList; set => tradeGroupRandomList = value; }
        public int TradeItemMin { get => tradeItemMin; set => tradeItemMin = value; }
        public int TradeItemMax { get => tradeItemMax; set => tradeItemMax = value; }
        public TradeGroup[] TradeGroups { get => tradeGroups; set => tradeGroups = value; }

        /// <summary>
        /// A null string yields an empty array. Otherwise each ';'-separated entry, with empty ones
        /// dropped, reads as id,weight; for example, g1,30 gives id g1 and weight 30. Extra fields
        /// are ignored and a non-numeric weight throws.
        /// </summary>
        public void PostImport()
        {
            if (TradeGroupRandomList == null)
            {
                TradeGroups = Array.Empty<TradeGroup>();
                return;
            }

            var split = TradeGroupRandomList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            TradeGroups = new TradeGroup[split.Length];
            for (int i = 0; i < split.Length; i++)
            {
                // An entry without a comma throws at fields[1].
                var fields = split[i].Split(',');
                TradeGroups[i] = new TradeGroup();
                TradeGroups[i].id = fields[0];
                TradeGroups[i].weight = int.Parse(fields[1]);
            }
        }
    }
}
