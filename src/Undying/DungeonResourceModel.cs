/*
 * Serializable data rows for dungeon tables: resources, rewards, storage, loot and NPC loot, each
 * tagged with a location and level id, with properties for assigning the fields. Rows that receive
 * item lists as packed strings turn them into arrays or lists. DungeonReward parses inside each
 * item-list setter, while DungeonStorage and DungeonNpcLoot parse in PostImport, which must run
 * after their string is set. Every parser drops empty ';'-separated entries, splits each entry on
 * ',' and reads numeric fields with int.Parse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class DungeonResource
    {
        [SerializeField] private string resourceIndex;
        [SerializeField] private string location;
        [SerializeField] private string levelId;
        [SerializeField] private float resourceRate;
        public string ResourceIndex { get => resourceIndex; set => resourceIndex = value; }
        public string Location { get => location; set => location = value; }
        public string LevelId { get => levelId; set => levelId = value; }
        public float ResourceRate { get => resourceRate; set => resourceRate = value; }
    }

    [Serializable]
    public class DungeonReward
    {
        [SerializeField] private string rewardsIndex;
        [SerializeField] private string location;
        [SerializeField] private string levelId;
        [SerializeField] private float rewardsRateMin;
        [SerializeField] private float rewardsRateMax;
        [SerializeField] private RandomItemConfig[] defaultItems;
        [SerializeField] private RandomItemConfig[] aidLowItems;
        [SerializeField] private RandomItemConfig[] aidMidItems;
        [SerializeField] private RandomItemConfig[] aidHighItems;
        [SerializeField] private RandomItemConfig[] bwn1Items;
        [SerializeField] private RandomItemConfig[] bwn2Items;
        public string RewardsIndex { get => rewardsIndex; set => rewardsIndex = value; }
        public string Location { get => location; set => location = value; }
        public string LevelId { get => levelId; set => levelId = value; }
        public float RewardsRateMin { get => rewardsRateMin; set => rewardsRateMin = value; }
        public float RewardsRateMax { get => rewardsRateMax; set => rewardsRateMax = value; }
        /// <summary>
        /// Write-only: each setter parses the string at once into the matching array, so reading
        /// goes through GetRandomItemConfigsByType.
        /// </summary>
        public string Default {set => defaultItems = ConvertToRandomItemConfigs(value); }
        public string AidLow {set => aidLowItems = ConvertToRandomItemConfigs(value); }
        public string AidMid {set => aidMidItems = ConvertToRandomItemConfigs(value); }
        public string AidHigh {set => aidHighItems = ConvertToRandomItemConfigs(value); }
        public string BWN1 {set => bwn1Items = ConvertToRandomItemConfigs(value); }
        public string BWN2 {set => bwn2Items = ConvertToRandomItemConfigs(value); }

        /// <summary>
        /// Each entry is id,countMin,countMax,enduranceMin,enduranceMax. For example, a,1,3,50,100
        /// yields itemId a, countRange (1,3) and enduranceRange (50,100). Fields past the fifth are
        /// ignored, and fewer than five throw IndexOutOfRangeException.
        /// </summary>
        private RandomItemConfig[] ConvertToRandomItemConfigs(string value)
        {
            // Empty entries, such as from a trailing ';' or an empty value, are skipped.
            // int.Parse throws on non-numeric fields.
            var items = (value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var results = new System.Collections.Generic.List<RandomItemConfig>();

            foreach (var item in items)
            {
                var parts = item.Split(',');
                var (name, minAmount, maxAmount, minEndurance, maxEndurance) = (parts[0], int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]));

                results.Add(new RandomItemConfig
                {
                    itemId = name,
                    countRange = new Vector2Int(minAmount, maxAmount),
                    enduranceRange = new Vector2Int(minEndurance, maxEndurance),
                });
            }

            return results.ToArray();
        }

        /// <summary>
        /// Maps each enum value to its parsed array. An array whose setter never ran keeps its
        /// serialized contents, and an undefined enum value throws ArgumentOutOfRangeException.
        /// </summary>
        public RandomItemConfig[] GetRandomItemConfigsByType(DungeonRewardType type)
        {
            return type switch
            {
                DungeonRewardType.Default => defaultItems,
                DungeonRewardType.AidLow => aidLowItems,
                DungeonRewardType.AidMid => aidMidItems,
                DungeonRewardType.AidHigh => aidHighItems,
                DungeonRewardType.BWN1 => bwn1Items,
                DungeonRewardType.BWN2 => bwn2Items,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        public enum DungeonRewardType
        {
            Default,
            AidLow,
            AidMid,
            AidHigh,
            BWN1,
            BWN2,
        }
    }

    [Serializable]
    public class DungeonStorage
    {
        [SerializeField] private string storageIndex;
        [SerializeField] private string location;
        [SerializeField] private string levelId;
        [SerializeField] private int storageValueMin;
        [SerializeField] private int storageValueMax;
        /// <summary>
        /// The raw packed string, hidden in the inspector, that PostImport turns into StorageItems.
        /// </summary>
        [SerializeField][HideInInspector] private string storageItemList;

        public string StorageIndex { get => storageIndex; set => storageIndex = value; }
        public string Location { get => location; set => location = value; }
        public string LevelId { get => levelId; set => levelId = value; }
        public int StorageValueMin { get => storageValueMin; set => storageValueMin = value; }
        public int StorageValueMax { get => storageValueMax; set => storageValueMax = value; }
        public string StorageItemList { get => storageItemList; set => storageItemList = value; }

        [Serializable]
        public class StorageItem
        {
            public string itemId;
            public int weight;
            public int enduranceMin;
            public int enduranceMax;
        }

        /// <summary>
        /// Replaced as a whole by PostImport and keeps its serialized contents until then.
        /// </summary>
        public StorageItem[] StorageItems;

        /// <summary>
        /// Parses "id,weight,enduMin,enduMax" entries separated by ';'. A null list gives an empty
        /// array; empty entries, such as from an empty string or a trailing ';', are skipped.
        /// </summary>
        public void PostImport()
        {
            if (StorageItemList == null)
            {
                StorageItems = Array.Empty<StorageItem>();
                return;
            }

            var split = StorageItemList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            StorageItems = new StorageItem[split.Length];
            for (int i = 0; i < split.Length; i++)
            {
                // Fields past the fourth are ignored. For example, x,5,10,20 gives weight 5 and
                // endurance 10 to 20.
                var temp = split[i].Split(',');
                StorageItems[i] = new StorageItem();
                StorageItems[i].itemId = temp[0];
                StorageItems[i].weight = int.Parse(temp[1]);
                StorageItems[i].enduranceMin = int.Parse(temp[2]);
                StorageItems[i].enduranceMax = int.Parse(temp[3]);
            }
        }
    }

    [Serializable]
    public class DungeonLoot
    {
        [Serializable]
        public class LootItem
        {
            public string itemId;
            public int weight;
            public int enduranceMin;
            public int enduranceMax;
        }

        [SerializeField] private string lootIndex;
        [SerializeField] private string location;
        [SerializeField] private string levelId;
        /// <summary>
        /// A value range per location and level, with no item list attached.
        /// </summary>
        [SerializeField] private int lootValueMin;
        [SerializeField] private int lootValueMax;
        public string LootIndex { get => lootIndex; set => lootIndex = value; }
        public string Location { get => location; set => location = value; }
        public string LevelId { get => levelId; set => levelId = value; }
        public int LootValueMin { get => lootValueMin; set => lootValueMin = value; }
        public int LootValueMax { get => lootValueMax; set => lootValueMax = value; }
    }

    //npc 的野饭跟事件绑定
    [Serializable]
    public class DungeonNpcLoot
    {
        /// <summary>
        /// Only Default exists; PostImport takes this value but reads lootItemListDefault
        /// regardless.
        /// </summary>
        public enum EventLootType
        {
            Default, //默认
        }

        [SerializeField] private string location;
        [SerializeField] private string levelId;
        [SerializeField] private int lootValueMin;
        [SerializeField] private int lootValueMax;
        /// <summary>
        /// Total NPC loot piles for the level; DungeonEventService loads its shared budget from
        /// this.
        /// </summary>
        [SerializeField] private int lootCountMax;

        [SerializeField] [HideInInspector] private string lootItemListDefault; //默认野饭属性

        public string Location { get => location; set => location = value; }
        public string LevelId { get => levelId; set => levelId = value; }
        public int LootValueMin { get => lootValueMin; set => lootValueMin = value; }
        public int LootValueMax { get => lootValueMax; set => lootValueMax = value; }
        public int LootCountMax { get => lootCountMax; set => lootCountMax = value; }
        public string LootItemListDefault { get => lootItemListDefault; set => lootItemListDefault = value; }

        /// <summary>
        /// Parses lootItemListDefault in the same id,weight,enduranceMin,enduranceMax layout as
        /// StorageItemList and fills LootItemsDefault. A null or empty string returns early and
        /// leaves the list as it was.
        /// </summary>
        public void PostImport(EventLootType eventLootType)
        {
            string value = lootItemListDefault;
            var items = LootItemsDefault;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            var split = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < split.Length; i++)
            {
                var temp = split[i].Split(',');
                items.Add(new LootItem());
                items[i].itemId = temp[0];
                items[i].weight = int.Parse(temp[1]);
                items[i].enduranceMin = int.Parse(temp[2]);
                items[i].enduranceMax = int.Parse(temp[3]);
            }
        }
        [Serializable]
        public class LootItem
        {
            public string itemId;
            public int weight;
            public int enduranceMin;
            public int enduranceMax;
        }
        /// <summary>
        /// The weighted pool from which event NPC loot is drawn, and the source of the cheapest
        /// item value. It starts empty.
        /// </summary>
        public List<LootItem> LootItemsDefault = new();
    }
}
