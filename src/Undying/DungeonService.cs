// DungeonService.cs

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Static gateway to dungeon data for the rest of the game: it reads components on the current
    /// level (LevelInfo, DungeonBelongTo, DungeonRewardsRate) and the SingletonData databases to
    /// answer questions about rates, rewards, traders, gambles and escape. Several lookups start
    /// from GetCurrentDungeonBelongTo and LevelService.GetCurrentLevelId and fall back to a neutral
    /// value such as 1 or an empty string when a component or config is missing. The escape texts
    /// and the forced refresh are delegates that DungeonSystem.OnLoad assigns. Until then the text
    /// getters throw on a null delegate, while ForceRefreshDungeon does nothing. Random draws go
    /// through UnityEngine.Random, so results share its global state.
    /// </summary>
    public static class DungeonService
    {
        /// <summary>
        /// 实例变量
        /// </summary>
        public static Action ForceRefreshDungeonImpl;
        /// <summary>
        /// Text providers assigned in DungeonSystem.OnLoad; each wrapper below calls Invoke
        /// directly, so calling one before that assignment throws NullReferenceException.
        /// </summary>
        public static Func<string> GetRandomCantEscapeReasonImpl;
        public static Func<string> GetCanEscapeTextImpl;
        public static Func<string> GetCantEsacpeTextImpl;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
        }

        /// <summary>
        /// True only when the current level object carries a LevelInfo whose LevelType is Dungeon;
        /// a level without LevelInfo counts as not in a dungeon.
        /// </summary>
        public static bool InDungeon => LevelBase.Instance.TryGetComponent(out LevelInfo info) && info.LevelType == LevelType.Dungeon;
        public static string GetRandomCantEscapeReason() => GetRandomCantEscapeReasonImpl.Invoke();
        public static string GetCanEscapeText() => GetCanEscapeTextImpl.Invoke();
        public static string GetCantEscapeText() => GetCantEsacpeTextImpl.Invoke();
        
        /// <summary>
        /// Clears the map dialog's view-mode flag first, then opens the "DungeonTip" dialog and
        /// hands it the world point through SendData.
        /// </summary>
        public static void ShowLeaveDungeonConfirmPanel(GameObject worldPoint)
        {
            Dialog_Map2.isViewMode = false;
            GameUI.Instance.Dialog.Show("DungeonTip").SendData(worldPoint);
        }

        /// <summary>
        /// Returns the LocationId from the current level's DungeonBelongTo component, or an empty
        /// string; callers treat empty as having no owning location and skip their config lookups.
        /// </summary>
        public static string GetCurrentDungeonBelongTo()
        {
            if (LevelBase.Instance.TryGetComponent(out DungeonBelongTo instance))
            {
                return instance.LocationId;
            }
            return string.Empty;
        }

        /// <summary>
        /// Resource multiplier for the current dungeon: the configured ResourceRate when inside a
        /// dungeon that has an owner and a config for that location and level id, otherwise 1.
        /// </summary>
        public static float GetResourceRate()
        {
            if (InDungeon)
            {
                var locationId = GetCurrentDungeonBelongTo();
                var dungeonId = LevelService.GetCurrentLevelId();
                if (!string.IsNullOrEmpty(locationId))
                {
                    DungeonResource dungeonResourceConfig = SingletonData.DungeonResourceConfigDatabase.GetDungeonResourceConfig(locationId, dungeonId);
                    if (dungeonResourceConfig != null)
                    {
                        return dungeonResourceConfig.ResourceRate;
                    }
                }
            }

            return 1f;
        }

        /// <summary>
        /// Draws a reward multiplier between RewardsRateMin and RewardsRateMax, both included by
        /// Unity's float Range, from the config for the owning location and current level; returns
        /// 1 with no owner or no config. Unlike GetResourceRate it does not check InDungeon.
        /// </summary>
        public static float CalculateRandomDungeonRewardsRate()
        {
            var locationId = GetCurrentDungeonBelongTo();
            var dungeonId = LevelService.GetCurrentLevelId();
            if (!string.IsNullOrEmpty(locationId))
            {
                DungeonReward dungeonRewardConfig = SingletonData.DungeonResourceConfigDatabase.GetDungeonRewardConfig(locationId, dungeonId);
                if (dungeonRewardConfig != null)
                {
                    return UnityEngine.Random.Range(dungeonRewardConfig.RewardsRateMin, dungeonRewardConfig.RewardsRateMax);
                }
            }

            return 1f;
        }

        /// <summary>
        /// Adds five failure chances (level, location, location circle size, distance from home,
        /// days spent) and returns 1 minus their total clamped to 0..1.
        /// </summary>
        public static float CalculateEscapeSuccessRate(string locationId, int locationCircleRadius, string levelId, int distanceToHome, int days)
        {
            SingletonData.DungeonDatabase.GetDungeonLevelConfig(levelId, out var dungeonLevelConfig);
            SingletonData.DungeonDatabase.GetDungeonLocationConfig(locationId, out var dungeonLocationConfig);
            // A null level or location config falls back to the database's default failure rate.
            float levelConfigEscapeFailRate = dungeonLevelConfig?.EscFailRate ?? SingletonData.DungeonDatabase.levelDefaultEscapeFailRate;
            float locationConfigEscapeFailRate = dungeonLocationConfig != null ? dungeonLocationConfig.escapeFailRate : SingletonData.DungeonDatabase.locationDefaultEscapeFailRate;
            float locationCircleEscapeFailRate = 0.05f;
            // (radius − 1) / 2, clamped to 0..1, is the Lerp weight from the full range down to 0:
            // radius 1 or less keeps the full range, radius 2 gives half, radius 3 or more gives
            // 0.
            locationCircleEscapeFailRate = Mathf.Lerp(SingletonData.DungeonDatabase.locationCircleEscapeFailRateRange, 0f, Mathf.Clamp01((locationCircleRadius - 1f) / 2f));
            float homeDistanceEscapeFailRate = 0.05f;
            // (distance − 1) / 11 runs from 0 to 1 over distances 1 to 12, so distance 6 adds 5/11
            // of the range and 12 or more adds all of it.
            homeDistanceEscapeFailRate = Mathf.Lerp(0f, SingletonData.DungeonDatabase.homeDistanceEscapeFailRateRange, Mathf.Clamp01((distanceToHome - 1f) / 11f));
            // 0.01 × days / 10 is 0.001 per day: 20 days add 0.02, from day 50 the term stays at
            // 0.05, and negative days clamp to 0.
            float inDungeonDurationEscapeFailRate = Mathf.Clamp(0.01f * days / 10f, 0f, 0.05f);
            // Example: level 0.1 + location 0.1 + radius 2 with a range of 0.2 (0.1) + distance 12
            // with a range of 0.1 (0.1) + 20 days (0.02) = 0.42, so the method returns 0.58;
            // totals above 1 return 0.
            float totalFailRate = Mathf.Clamp01(levelConfigEscapeFailRate + locationConfigEscapeFailRate + locationCircleEscapeFailRate + homeDistanceEscapeFailRate + inDungeonDurationEscapeFailRate);
            return 1f - totalFailRate;
        }

        /// <summary>
        /// Preserve keeps this method from being removed by Unity's managed code stripping. It
        /// returns the Rate of the level's DungeonRewardsRate component, or 1 when the level has
        /// none.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static float GetDungeonRewardsRate()
        {
            if (LevelBase.Instance.TryGetComponent(out DungeonRewardsRate rate))
            {
                return rate.Rate;
            }
            return 1f;
        }

        /// <summary>
        /// Fills an NPC's empty slots with trade goods. It picks one trade group by weight from the
        /// trader config for the owning location and level, then, for a random number of slots,
        /// picks a weighted item from that group and a count for it. Nothing is added when there is
        /// no owner, no trader config, no trade group or no trade item.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void AddDungeonTraderItemsToNPC(GameObject npc)
        {
            var locationId = GetCurrentDungeonBelongTo();
            var dungeonId = LevelService.GetCurrentLevelId();
            if (string.IsNullOrEmpty(locationId))
            {
                return;
            }

            DungeonTrader traderConfig = SingletonData.DungeonResourceConfigDatabase.GetDungeonTraderConfig(locationId, dungeonId);
            if (traderConfig == null)
            {
                return;
            }

            WeightedList<TradeGroup> traderGroupWeightedList = new WeightedList<TradeGroup>();
            // Returning here means no weighted draw is ever made from an empty group list.
            if (traderConfig.TradeGroups.Length == 0)
            {
                return;
            }

            foreach (var tradeGroup in traderConfig.TradeGroups)
            {
                traderGroupWeightedList.Add(new WeightedValue<TradeGroup>()
                {
                    weight = tradeGroup.weight,
                    value =  tradeGroup
                });
            }
            
            // Only the drawn group's id is kept; the group's item list comes from the separate
            // DungeonTradeGroup config.
            var tradeGroupId = traderGroupWeightedList.RandomElement().id;
            DungeonTradeGroup dungeonGroupConfig = SingletonData.DungeonResourceConfigDatabase.GetDungeonTradeGroupConfig(tradeGroupId);
            if (dungeonGroupConfig == null)
            {
                return;
            }

            if (dungeonGroupConfig.TradeItems.Length == 0)
            {
                return;
            }
            
            NPCController npcScript = npc.GetComponentInChildren<NPCController>();

            // Integer Random.Range excludes its upper bound, so the + 1 makes TradeItemMax a
            // possible slot count: min 2 and max 4 give 2, 3 or 4.
            var slotNum = UnityEngine.Random.Range(traderConfig.TradeItemMin, traderConfig.TradeItemMax + 1);
            for (int i = 0; i < slotNum; i++)
            {
                // The weighted list is rebuilt from every trade item for each slot, so the same
                // item can be drawn for several slots.
                WeightedList<DungeonTradeGroup.TradeGroupItem> tradeGroupItemWeightedList = new WeightedList<DungeonTradeGroup.TradeGroupItem>();
                foreach (var tradeGroupItem in dungeonGroupConfig.TradeItems)
                {
                    tradeGroupItemWeightedList.Add(new WeightedValue<DungeonTradeGroup.TradeGroupItem>()
                    {
                        value = tradeGroupItem,
                        weight = tradeGroupItem.weight
                    });
                }

                DungeonTradeGroup.TradeGroupItem tradeItem = tradeGroupItemWeightedList.RandomElement();
                //获取交易物品的最大堆叠数
                int maxStackCount = ItemService.GetItemPrototypeByItemId(tradeItem.itemId).GetStackCount();
                
                //计算物品的交易数量
                int tradeCount = UnityEngine.Random.Range(tradeItem.countMin, (Math.Min(tradeItem.countMax,maxStackCount) + 1));
                
                // The count drawn above lies between countMin and the smaller of countMax and the
                // stack size, both included: countMin 2, countMax 50 and a stack of 20 give 2 to
                // 20, so one slot never holds more than a full stack.
                npcScript.TryReceiveItemAtEmptySlot(ItemService.CreateItemInfo(tradeItem.itemId, tradeCount));
            }
        }

        /// <summary>
        /// Stocks an NPC with the item it wants as gamble stakes. The NPC's wealth divided by the
        /// item's trade value, truncated and at least 1, is split into stacks no larger than the
        /// stack size. Each stack goes into an empty slot, with at most maxSlotNum slots used.
        /// </summary>
        public static void AddGambleItemToNpcByWealth(GameObject npc, int maxSlotNum = 5)
        {
            //获取赌博对应物品数量
            //获取NPC对应的赌博物品数量的Slot数量
            NPCController npcScript = npc.GetComponentInChildren<NPCController>();
            if (npcScript == null)
            {
                return;
            }
            
            var npcWantedItemId = npcScript.FaceDownFaceUpData._npcWantedItemId;
            var wealthValue = npcScript.FaceDownFaceUpData._wealthValue;
            
            //获取一个物品的财富价值
            var itemTradeValue = ItemService.GetItemPrototypeByItemId(npcWantedItemId).Tradevalue;
            // Returning on a trade value of 0 means the division below never divides by zero.
            if (itemTradeValue == 0)
            {
                return;
            }
            
            //计算NPC可以承担的赌注总数量，向下取整
            int npcMaxGambleItemCount = (int)(wealthValue / itemTradeValue);
            // An NPC whose wealth is below one item's value still stakes a single item.
            if (npcMaxGambleItemCount < 1)
                npcMaxGambleItemCount = 1; 

            //获取赌博物品的最大堆叠数
            int itemMaxStackNum = ItemService.GetItemPrototypeByItemId(npcWantedItemId).GetStackCount();
            //放物品到槽位
            int countInCurrentStack;

            // Example: wealth 250 and trade value 10 give 25 items; with a stack size of 10 the
            // loop places 10, 10 and 5. With maxSlotNum 2 it places 10 and 10, and the remaining 5
            // are not placed.
            while (npcMaxGambleItemCount >= 1 && maxSlotNum >= 1)
            {
                countInCurrentStack = Mathf.Min(npcMaxGambleItemCount, itemMaxStackNum);
                npcScript.TryReceiveItemAtEmptySlot(ItemService.CreateItemInfo(npcWantedItemId, countInCurrentStack));
                npcMaxGambleItemCount -= countInCurrentStack;
                maxSlotNum--;
            }
        }

        /// <summary>
        /// Lists the distinct resource types a dungeon offers, in first-seen order: types derived
        /// from the storage config's item ids come first, then the level config's ResourceTypes,
        /// each marked HaveResource.
        /// </summary>
        public static ResourceStatisticsInfo[] GetDungeonResourceStatisticsInfo(string locationId, string dungeonId)
        {
            // The second underscore-separated part of the id is the config key, e.g. "a_b_c" gives
            // "b"; an id without an underscore makes index 1 out of range and throws.
            var dungeonFullName = dungeonId.Split('_')[1];
            var storageConfig = SingletonData.DungeonResourceConfigDatabase.GetDungeonStorageConfig(locationId, dungeonFullName);
            SingletonData.DungeonDatabase.GetDungeonLevelConfig(dungeonFullName, out var dungeonLevelConfig);

            var allDungeonResourceType = new List<ResourceType>();
            
            foreach (var storageConfigStorageItem in storageConfig.StorageItems)
            {
                var item = GetResourceType(storageConfigStorageItem.itemId);
                if (!allDungeonResourceType.Contains(item))
                {
                    allDungeonResourceType.Add(item);
                }
            }

            // The level config is optional; without it only the storage-derived types are listed.
            if (dungeonLevelConfig != null)
            {
                foreach (var levelStorageType in dungeonLevelConfig.ResourceTypes)
                {
                    if (!allDungeonResourceType.Contains(levelStorageType))
                    {
                        allDungeonResourceType.Add(levelStorageType);
                    }
                }
            }


            return allDungeonResourceType.Select(x => new ResourceStatisticsInfo
            {
                ResourceType = x,
                HaveResource = true
            }).ToArray();
        }

        /// <summary>
        /// Returns the translated DesTerm of the level config for this id, or an empty string when
        /// no config is found.
        /// </summary>
        public static string GetDungeonDescriptionText(string dungeonId)
        {
            SingletonData.DungeonDatabase.GetDungeonLevelConfig(dungeonId, out var dungeonLevelConfig);
            if (dungeonLevelConfig != null)
            {
                return LanguageService.GetTranslation(dungeonLevelConfig.DesTerm);
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps an item id to a resource type. Fixed ids are tested first, in the order written,
        /// and the first matching branch wins. Other ids fall back to survival-book tags in the
        /// order food, medicine, tool, weapon, and anything left over is Other.
        /// </summary>
        private static ResourceType GetResourceType(string itemId)
        {
            if (itemId == "Item_Material_Water_Dirty_T01" || itemId == "Item_Food_Water_Potable_T01")
            {
                return ResourceType.Water;
            }
            if (itemId == "Item_Material_Wood_T01" || itemId == "Item_Material_Fire_Wood_T01")
            {
                return ResourceType.Tree;
            }
            if (itemId == "Item_Material_Antidote_T01" || itemId == "Item_Material_Herb_T01" || itemId == "Item_Material_Herb_T01" || itemId == "Item_Material_Potato_Raw_T01" ||itemId == "Item_Food_Tomato_T01")
            {
               return ResourceType.Plant;
            }

            if (itemId == "Item_Material_Mushroom_Raw_T01" || itemId == "Item_Material_WildGreens_Raw_T01" ||itemId == "Item_Material_Herb_T01")
            {
                return ResourceType.Mushroom;
            }

            if (itemId == "Item_Material_BlueOre_T01" || itemId == "Item_Material_RedOre_T01")
            {
                return ResourceType.Ore;
            }
         
            if (itemId == "Item_Material_Fish_T01")
            {
                return ResourceType.Fish;
            }

            if (itemId == "Item_Material_Meat_Raw_T01")
            {
                return ResourceType.Meat;
            }

            if (ItemService.CheckBookTag(itemId, SurvivalBookItemType.food))
            {
                return ResourceType.Food;
            }
            
            if (ItemService.CheckBookTag(itemId, SurvivalBookItemType.medicine))
            {
                return ResourceType.Medicine;
            }

            if (ItemService.CheckBookTag(itemId, SurvivalBookItemType.tool))
            {
                return ResourceType.Tool;
            }

            if (ItemService.CheckBookTag(itemId, SurvivalBookItemType.weapon))
            {
                return ResourceType.Weapon;
            }

            return ResourceType.Other;
        }

        /// <summary>
        /// Draws one reward item of the named type for the current dungeon. The id is parsed by
        /// name into a DungeonRewardType; Enum.Parse throws ArgumentException for an unknown name.
        /// One RandomItemConfig is then picked from that type's list, and count and endurance are
        /// drawn from its ranges.
        /// </summary>
        public static ItemInfo GetDungeonReward(string id)
        {
            var locationId = GetCurrentDungeonBelongTo();
            var dungeonId = LevelService.GetCurrentLevelId();
            DungeonReward rewardConfig = SingletonData.DungeonResourceConfigDatabase.GetDungeonRewardConfig(locationId, dungeonId);
            RandomItemConfig randomItemConfig = rewardConfig.GetRandomItemConfigsByType((DungeonReward.DungeonRewardType)Enum.Parse(typeof(DungeonReward.DungeonRewardType), id)).RandomElement();
            // With integer bounds Random.Range excludes the maximum, so the + 1 makes y reachable:
            // countRange (1, 3) yields 1, 2 or 3.
            return ItemService.CreateItemInfo(randomItemConfig.itemId, UnityEngine.Random.Range(randomItemConfig.countRange.x, randomItemConfig.countRange.y + 1),
                UnityEngine.Random.Range(randomItemConfig.enduranceRange.x, randomItemConfig.enduranceRange.y + 1));
        }

        /// <summary>
        /// Returns a float drawn between x and y of the range for this event type in the owning
        /// location's event config.
        /// </summary>
        public static float GetEventRangeRes(DungeonEventLocation.EventRangeType eventRangeType)
        {
            var locationId = GetCurrentDungeonBelongTo();
            Vector2 eventRangeByType = SingletonData.DungeonDatabase.GetDungeonEventLocation(locationId).GetEventRangeByType(eventRangeType);
            return UnityEngine.Random.Range(eventRangeByType.x, eventRangeByType.y);
        }

        /// <summary>
        /// Picks a gamble difficulty using the weights configured for the owning location.
        /// </summary>
        public static DungeonEventLocation.GambleDifficultyType GetEventGambleDifficulty()
        {
            var locationId = GetCurrentDungeonBelongTo();
            return SingletonData.DungeonDatabase.GetDungeonEventLocation(locationId).GetGambleDifficultyWeights().RandomElement();
        }

        /// <summary>
        /// Picks the gamble stake item id using the weights configured for the owning location.
        /// </summary>
        public static string GetEventGambleItemID()
        {
            var locationId = GetCurrentDungeonBelongTo();
            return SingletonData.DungeonDatabase.GetDungeonEventLocation(locationId).GetGambleItemWeights().RandomElement();
        }

        /// <summary>
        /// The null-conditional call makes this a no-op until DungeonSystem has assigned
        /// ForceRefreshDungeonImpl.
        /// </summary>
        public static void ForceRefreshDungeon()
        {
            ForceRefreshDungeonImpl?.Invoke();
        }

        /// <summary>
        /// Parses text such as "(3, -2)" into (3, -2). Input without "(" returns Vector2Int.zero.
        /// Parentheses are trimmed from both ends, and the first two comma-separated parts go
        /// through int.Parse, which allows surrounding spaces. Extra parts are ignored; fewer than
        /// two parts, or a non-numeric part, throws.
        /// </summary>
        public static Vector2Int ParseStringToVector2Int(string input)
        {
            if (!input.Contains("("))
            {
                return Vector2Int.zero;
            }
            // 移除括号
            input = input.Trim('(',')');

            // 分割字符串
            string[] parts = input.Split(',');

            // 转换为整数
            int x = int.Parse(parts[0]);
            int y = int.Parse(parts[1]);

            // 返回结果
            return new Vector2Int(x, y);
        }
    }
}
