/*
 * Holds the dungeon configuration tables and answers lookups on them. Row classes keep imported
 * values. Some also keep a raw string of ';'-separated entries that their PostImport method parses
 * into typed arrays or objects, so PostImport has to run before those parsed fields are read.
 * DungeonResourceConfigAsset gathers one array per row kind. DungeonResourceConfigDatabase wraps a
 * single asset and picks rows by location with a preferred level id, or for trade groups by group
 * id, returning null when nothing matches.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// One trade group row: an id plus a raw item list string that PostImport expands into
    /// TradeItems. The raw string is hidden in the Inspector, while the parsed array stays visible.
    /// </summary>
    [Serializable]
    public class DungeonTradeGroup
    {
        public string DungeonTradeGroupId { get => dungeonTradeGroupId;set => dungeonTradeGroupId = value; }
        [SerializeField] private string dungeonTradeGroupId;
        public string ItemList { get => itemList; set => itemList = value; }
        [HideInInspector, SerializeField] private string itemList;

        public TradeGroupItem[] TradeItems { get => tradeItems;set => tradeItems = value; }
        [SerializeField] private TradeGroupItem[] tradeItems;

        public void PostImport()
        {
            // A null list leaves an empty array, so callers never see a null TradeItems. Empty
            // entries, such as from an empty string or a trailing ';', are skipped.
            if (ItemList == null)
            {
                TradeItems = Array.Empty<TradeGroupItem>();
                return;
            }
            // Entries are separated by ';' and fields by ',' in the order itemId, weight,
            // countMin, countMax. For example "a,5,1,3;b,2,1,1" gives two items, the first with
            // weight 5 and counts 1 to 3.
            var groups = ItemList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            TradeItems = new TradeGroupItem[groups.Length];

            for (int i = 0; i < groups.Length; i++)
            {
                // Each entry needs at least four fields and any later fields are ignored. Fewer
                // fields throw IndexOutOfRangeException, and a non-numeric weight or count throws
                // FormatException from int.Parse, leaving TradeItems partly filled.
                var detail = groups[i].Split(',');
                TradeItems[i] = new TradeGroupItem();
                TradeItems[i].itemId = detail[0];
                TradeItems[i].weight = int.Parse(detail[1]);
                TradeItems[i].countMin = int.Parse(detail[2]);
                TradeItems[i].countMax = int.Parse(detail[3]);
            }
        }

        /// <summary>
        /// Plain parsed entry; in this code its fields are filled only by PostImport above.
        /// </summary>
        [Serializable]
        public class TradeGroupItem
        {
            public string itemId;
            public int weight;
            public int countMin;
            public int countMax;
        }
    }

    /// <summary>
    /// A hide row per location and level. TradeItemMin and TradeItemMax are kept as imported, while
    /// the hidden raw list becomes TradeGroups through PostImport.
    /// </summary>
    [Serializable]
    public class DungeonHide
    {
        public string HideIndex { get => hideIndex; set => hideIndex = value; }
        [SerializeField] private string hideIndex;
        public string Location { get => location; set => location = value; }
        [SerializeField] private string location;
        public string LevelId { get => levelId; set => levelId = value; }
        [SerializeField] private string levelId;

        public string TradeGroupRandomList { get => tradeGroupRandomList; set => tradeGroupRandomList = value; }
        [HideInInspector, SerializeField] private string tradeGroupRandomList;

        public int TradeItemMin { get => tradeItemMin; set => tradeItemMin = value; }
        [SerializeField] private int tradeItemMin;
        public int TradeItemMax { get => tradeItemMax; set => tradeItemMax = value; }
        [SerializeField] private int tradeItemMax;

        public TradeGroup[] TradeGroups;

        /// <summary>
        /// Parses TradeGroupRandomList into TradeGroups as "id,weight;id,weight". Each entry needs
        /// at least two fields. A null list gives an empty array; empty entries, such as from an
        /// empty string or a trailing ';', are skipped.
        /// </summary>
        public void PostImport()
        {
            if (TradeGroupRandomList == null)
            {
                TradeGroups = Array.Empty<TradeGroup>();
                return;
            }
            var groups = TradeGroupRandomList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            TradeGroups = new TradeGroup[groups.Length];

            for (int i = 0; i < groups.Length; i++)
            {
                // Fields after the second are ignored. A non-numeric weight throws
                // FormatException, leaving TradeGroups partly filled.
                var detail = groups[i].Split(',');
                TradeGroups[i] = new TradeGroup();
                TradeGroups[i].id = detail[0];
                TradeGroups[i].weight = int.Parse(detail[1]);
            }
        }
    }

    /// <summary>
    /// Per location and level settings for three grid kinds, Empty, Easy and Hard, each with a
    /// pressure range and a raw drop string that PostImport turns into a PressureGrid. Only Easy
    /// and Hard carry a grid count, and in the Inspector the hidden raw fields are replaced by the
    /// three parsed grids.
    /// </summary>
    [Serializable]
    public class DungeonCodyCave
    {
        public string HideIndex { get => hideIndex; set => hideIndex = value; }
        [SerializeField] private string hideIndex;
        public string Location { get => location; set => location = value; }
        [SerializeField] private string location;
        public string LevelId { get => levelId; set => levelId = value; }
        [SerializeField] private string levelId;

        public int EmptyPressurMin { get => emptyPressurMin; set => emptyPressurMin = value; }
        [HideInInspector, SerializeField] private int emptyPressurMin;
        public int EmptyPressureMax { get => emptyPressureMax; set => emptyPressureMax = value; }
        [HideInInspector, SerializeField] private int emptyPressureMax;
        public string EmptyGridDrop { get => emptyGridDrop; set => emptyGridDrop = value; }
        [HideInInspector, SerializeField] private string emptyGridDrop;

        public int EasyGridCount { get => easyGridCount; set => easyGridCount = value; }
        [SerializeField] private int easyGridCount;
        public int EasyPressurMin { get => easyPressurMin; set => easyPressurMin = value; }
        [HideInInspector, SerializeField] private int easyPressurMin;
        public int EasyPressureMax { get => easyPressureMax; set => easyPressureMax = value; }
        [HideInInspector, SerializeField] private int easyPressureMax;
        public string EasyGridDrop { get => easyGridDrop; set => easyGridDrop = value; }
        [HideInInspector, SerializeField] private string easyGridDrop;

        public int HardGridCount { get => hardGridCount; set => hardGridCount = value; }
        [SerializeField] private int hardGridCount;
        public int HardPressurMin { get => hardPressurMin; set => hardPressurMin = value; }
        [HideInInspector, SerializeField] private int hardPressurMin;
        public int HardPressureMax { get => hardPressureMax; set => hardPressureMax = value; }
        [HideInInspector, SerializeField] private int hardPressureMax;
        public string HardGridDrop { get => hardGridDrop; set => hardGridDrop = value; }
        [HideInInspector, SerializeField] private string hardGridDrop;

        public PressureGrid EmptyGrid;
        public PressureGrid EasyGrid;
        public PressureGrid HardGrid;

        public void PostImport()
        {
            // Each drop string is read as "groupId,weight"; for example "g1,0.5" gives dropGroup
            // "g1" and dropWeight 0.5. There is no null check here, so all three strings must be
            // set before this runs, and a string without a comma throws IndexOutOfRangeException.
            var emptyDrop = EmptyGridDrop.Split(',');
            var easyDrop = EasyGridDrop.Split(',');
            var hardDrop = HardGridDrop.Split(',');
            
            // Grids are assigned one at a time, so a parse failure on a later grid leaves the
            // earlier grids already replaced.
            EmptyGrid = new PressureGrid(EmptyPressurMin, EmptyPressureMax, emptyDrop[0], float.Parse(emptyDrop[1]));
            EasyGrid = new PressureGrid(EasyPressurMin, EasyPressureMax, easyDrop[0], float.Parse(easyDrop[1]));
            HardGrid = new PressureGrid(HardPressurMin, HardPressureMax, hardDrop[0], float.Parse(hardDrop[1]));
        }

        /// <summary>
        /// Pairs a pressure range with the drop group id and weight taken from the matching drop
        /// string.
        /// </summary>
        [Serializable]
        public class PressureGrid
        {
            public int minPressure;
            public int maxPressure;
            public string dropGroup;
            public float dropWeight;
            public PressureGrid(int min, int max, string dropGroupId, float weight)
            {
                minPressure = min;
                maxPressure = max;
                dropGroup = dropGroupId;
                dropWeight = weight;
            }
        }
    }

    /// <summary>
    /// Per location and level NPC weapon drop settings. The generator behaviour copies the rate and
    /// the DurableMin to DurableMax range onto every human character in the level.
    /// </summary>
    [Serializable]
    public class DungeonWeaponDrop
    {
        public string Location { get => location; set => location = value; }
        [SerializeField] private string location;
        public string LevelId { get => levelId; set => levelId = value; }
        [SerializeField] private string levelId;
        public float HumanWeaponDropRate { get => humanWeaponDropRate; set => humanWeaponDropRate = value; }
        [SerializeField] private float humanWeaponDropRate;
        public int DurableMin { get => durableMin; set => durableMin = value; }
        [SerializeField] private int durableMin;
        public int DurableMax { get => durableMax; set => durableMax = value; }
        [SerializeField] private int durableMax;
    }

    /// <summary>
    /// Stores every dungeon config table as one array per row kind. The database matches rows by
    /// their fields, not by index.
    /// </summary>
    [CreateAssetMenu(fileName = "DungeonResourceConfigAsset", menuName = "Undying/Dungeon/DungeonResourceConfigAsset")]
    public class DungeonResourceConfigAsset : ScriptableObject
    {
        public DungeonResource[] dungeonResources;
        public DungeonReward[] dungeonRewards;
        public DungeonStorage[] dungeonStorages;
        public DungeonLoot[] dungeonLoots;
        public DungeonNpcLoot[] dungeonNpcLoots;
        public DungeonTrader[] dungeonTraders;
        public DungeonTradeGroup[] dungeonTradeGroups;
        public DungeonHide[] dungeonHides;
        public DungeonCodyCave[] dungeonCodyCave;
        public DungeonWeaponDrop[] dungeonWeaponDrop;
    }

    /// <summary>
    /// Wraps one config asset set in the Inspector and exposes typed lookups over its arrays.
    /// configAsset must be assigned, since every lookup reads through it.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Dungeon/DungeonResourceConfigDatabase")]
    public class DungeonResourceConfigDatabase : ScriptableObject
    {
        [SerializeField]
        private DungeonResourceConfigAsset configAsset;

        /// <summary>
        /// Keeps only rows for the given location, then puts rows whose LevelId equals the given
        /// level first. False sorts before true, so descending order puts matches ahead, and the
        /// stable sort keeps array order among ties. For rows A(loc1,"x"), B(loc1,"y") and
        /// C(loc2,"y"), the query (loc1,"y") returns B, (loc1,"z") returns A, and any loc3 query
        /// returns null. The other location lookups below work the same way.
        /// </summary>
        public DungeonResource GetDungeonResourceConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonResources
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        public DungeonReward GetDungeonRewardConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonRewards
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        public DungeonStorage GetDungeonStorageConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonStorages
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        public DungeonLoot GetDungeonLootConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonLoots
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        public DungeonNpcLoot GetDungeonNpcLootConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonNpcLoots
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        public DungeonTrader GetDungeonTraderConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonTraders
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        /// <summary>
        /// Matches on group id only, with no level fallback. With duplicate ids the first row wins,
        /// and an unknown id gives null. The returned row's TradeItems are those from its last
        /// PostImport call.
        /// </summary>
        public DungeonTradeGroup GetDungeonTradeGroupConfig(string groupId)
        {
            return configAsset.dungeonTradeGroups
                .Where(x => x.DungeonTradeGroupId == groupId)
                .FirstOrDefault();
        }

        public DungeonHide GetDungeonHideConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonHides
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the row without calling PostImport, so its three grids are the ones built by the
        /// last PostImport run.
        /// </summary>
        public DungeonCodyCave GetDungeonCodyCaveConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonCodyCave
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }

        /// <summary>
        /// Like the other lookups, this one prefers a row whose LevelId matches, otherwise the first
        /// row for the location.
        /// </summary>
        public DungeonWeaponDrop GetDungeonWeaponDropConfig(string locationTheDungeonBelongTo, string dungeonLevelId)
        {
            return configAsset.dungeonWeaponDrop
                .Where(x => x.Location == locationTheDungeonBelongTo)
                .OrderByDescending(x => x.LevelId == dungeonLevelId)
                .FirstOrDefault();
        }
    }
}
