/*
 * Static helpers for dungeon events. They split a level's NPC loot budget across event NPCs,
 * measure the current dungeon's distance from home, pick a car level for that distance, and link
 * group NPCs as mutual friends. Loot allocation shares one static remaining count:
 * RefreshEventNpcLootCount_Left sets it to -1, the next allocation loads it from the config's
 * LootCountMax, and each allocation after that subtracts from it until nothing is left.
 * DistributeEventNpcLootPileByAverage computes its share, asks GetDungeonEventNpcLootPile for
 * items, and hands each item to a random living NPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.GameCharacter;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying
{
    public static class DungeonEventService
    {
        /// <summary>
        /// A value of -1 means not loaded yet; 0 or below means the budget is spent and no more
        /// loot is generated.
        /// </summary>
        private static int EventNpcLootCount_Left = -1;

        public static void RefreshEventNpcLootCount_Left()
        {
            EventNpcLootCount_Left = -1;
        }

        /// <summary>
        /// 给事件中的野饭按比例分配总数
        /// 按比例表示 当前分配的数量 / 该事件总数量 == npcs.Count / sumOfAllNpcs
        /// </summary>
        public static void DistributeEventNpcLootPileByAverage(DungeonNpcLoot.EventLootType eventLootType, List<GameObject> npcs,
            int sumOfAllNpcs)
        {
            //获取没死亡的npc
            List<GameObject> aliveNpcs =
                npcs.Where(x => x != null && !x.GetComponentInChildren<NPCController>().Dead).ToList();
            // With no living NPCs nothing is generated and the shared budget is left untouched.
            if (aliveNpcs.Count <= 0)
            {
                return;
            }

            //获取npc分配的野饭数量
            float proportion = (float)npcs.Count / (float)sumOfAllNpcs;
            // The proportion and npcNum use the full npcs count, dead ones included. For example,
            // 3 of 12 NPCs gives 0.25.
            List<ItemInfo> npcLoot = GetDungeonEventNpcLootPile(eventLootType, npcs.Count, proportion); //分配野饭
            // Each item goes to a random living NPC, so one NPC can receive several. The result of
            // TryReceiveItem is ignored, so an item not received is not retried.
            foreach (var itemInfo in npcLoot)
            {
                aliveNpcs.RandomElement().GetComponentInChildren<NPCController>()
                    .TryReceiveItem(itemInfo, out _);
            }
        }

        /// <summary>
        /// 获取按内容组成的野饭数
        /// </summary>
        private static List<ItemInfo> GetDungeonEventNpcLootPile(DungeonNpcLoot.EventLootType eventLootType, int npcNum,
            float proportion)
        {
            var res = new List<ItemInfo>();
            string location = DungeonService.GetCurrentDungeonBelongTo();
            string levelId = LevelService.GetCurrentLevelId();
            var dungeonNpcLootConfig = SingletonData.DungeonResourceConfigDatabase.GetDungeonNpcLootConfig(location, levelId);

            // A value of -1 marks the first use since the last refresh, so the budget loads from
            // this level's LootCountMax.
            if (EventNpcLootCount_Left == -1)
            {
                EventNpcLootCount_Left = dungeonNpcLootConfig.LootCountMax;
            }

            //计算每个npc拥有物品数量  先算比例数，再取最小
            var npcLootNum = Mathf.Min(npcNum, Mathf.RoundToInt(dungeonNpcLootConfig.LootCountMax * proportion));
            //每个事件按总数累加
            if (EventNpcLootCount_Left <= 0)
            {
                return res;
            }

            // Example: LootCountMax 10, proportion 0.3 and 4 NPCs give min(4, 3) = 3 piles; with 2
            // left in the budget, that becomes 2. A share that rounds to 0 is raised to 1, which
            // the budget, being at least 1 here, can cover.
            if (npcLootNum > 0)
            {
                npcLootNum = Mathf.Min(npcLootNum, EventNpcLootCount_Left); //取最少
            }
            else
            {
                npcLootNum = 1;
            }

            // Deducted before generation, so the budget counts piles, not items; each pile below
            // may hold several items.
            EventNpcLootCount_Left -= npcLootNum;
            var weightedList = new WeightedList<DungeonNpcLoot.LootItem>();
            var itemIdList = dungeonNpcLootConfig.LootItemsDefault;
            //填充可用野饭
            foreach (var itemId in itemIdList)
            {
                weightedList.Add(new WeightedValue<DungeonNpcLoot.LootItem>
                {
                    weight = itemId.weight,
                    value = itemId
                });
            }

            // 计算最小物品价值 防止死循环
            int minItemValue = itemIdList
                .Min(x => ItemService.GetItemPrototypeByItemId(x.itemId)._Itemvalue);
            // Each pile draws a random value target between LootValueMin and LootValueMax and adds
            // weighted random items until their summed value reaches it. It stops early once even
            // the cheapest item would push the total past LootValueMax. For example, a target of
            // 7.5 with items worth 4 and 4 stops at 8.
            for (int i = 0; i < npcLootNum; i++)
            {
                float allLootValue = Random.Range((float)dungeonNpcLootConfig.LootValueMin, (float)dungeonNpcLootConfig.LootValueMax);
                int lootValueCount = 0;
                while (lootValueCount < allLootValue)
                {
                    if (lootValueCount + minItemValue > dungeonNpcLootConfig.LootValueMax)
                    {
                        break; //防止死循环，循环内兜底逻辑
                    }

                    //npc加载物品
                    var lootItem = weightedList.RandomElement();
                    string selectedItemId = lootItem.itemId;
                    // Integer Random.Range excludes its upper bound, hence the +1 to make
                    // enduranceMax reachable.
                    int endurance = Random.Range(lootItem.enduranceMin, lootItem.enduranceMax + 1);
                    // Negative prototype values count as 0 toward the pile's value.
                    int itemValue = Mathf.Max(
                        SingletonData.ItemDatabase.GetPrototype(selectedItemId)._Itemvalue, 0);
                    ItemInfo itemInfo = new ItemInfo
                    {
                        itemId = selectedItemId,
                        count = 1,
                        endurance = endurance,
                        serializableGuid = Guid.NewGuid().ToString(),
                    };
                    res.Add(itemInfo);
                    lootValueCount += itemValue;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the larger of the x and y gaps between the home cell and the cell parsed from a
        /// character's level id. It uses cody when MainPlayer is Anling and anling otherwise. For
        /// example, home (2,5) and (4,1) give max(2, 4) = 4.
        /// </summary>
        public static int GetCurDungeonCycleDisToHome()
        {
            PlayerCharacter character;
            if (GameWorldBase.Instance.MainPlayer == MemberType.Anling)
            {
                character = GameWorldBase.Instance.cody;
            }
            else
            {
                character = GameWorldBase.Instance.anling;
            }

            Vector2Int charPos;
            MapSystem.TryParseMapPos(character.CurrentLevelId, out charPos);
            Vector2Int home = MapSystem.Instance.CurrentMap.FindCell("Location_Home").Value;
            int dis_1 = Mathf.Abs(home.x - charPos.x);
            int dis_2 = Mathf.Abs(home.y - charPos.y);
            return Mathf.Max(dis_1, dis_2);
        }

        [UnityEngine.Scripting.Preserve]
        public static int GetCarLevelRespondToCurDungeon()
        {
            // Returns the first index below GetCarMaxLevel whose moveRange covers the distance. If
            // none does, GetCarMaxLevel itself is returned.
            int curDungeonCycleDisToHome = GetCurDungeonCycleDisToHome();
            int carLevel = MapSystem.Instance.GetCarMaxLevel();
            for (int i = 0; i < MapSystem.Instance.GetCarMaxLevel(); i++)
            {
                if (curDungeonCycleDisToHome <= MapSystem.Instance.CarLevelConfigs[i].moveRange)
                {
                    carLevel = i;
                    break;
                }
            }

            return carLevel;
        }

        /// <summary>
        /// 设置群体 npc 彼此间的好友关系
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void SetGroupFriendLinks(List<GameObject> group)
        {
            // Null members and objects without an NPCController are skipped, so links cover only
            // actual NPCs.
            var groupNpc = new List<NPCController>();
            foreach (var member in group)
            {
                var temp = member?.GetComponentInChildren<NPCController>();
                if (temp != null)
                {
                    groupNpc.Add(temp);
                }
            }

            for (int i = 0; i < groupNpc.Count; i++)
            {
                // Builds each NPC's array of the other NpcIds in group order. Past index i, each
                // index j shifts to j-1; with 4 NPCs, NPC 1 gets the ids of NPCs 0, 2 and 3.
                var leftMember = new string[groupNpc.Count - 1];
                for (int j = 0; j < groupNpc.Count; j++)
                {
                    if (i != j)
                    {
                        var k = j > i ? j - 1 : j;
                        leftMember[k] = groupNpc[j].NpcId;
                    }
                }

                if (groupNpc[i].FriendshipLink == null)
                {
                    groupNpc[i].FriendshipLink = new FriendshipLink();
                }

                // Replaces any existing linkedNPCs instead of merging with them.
                groupNpc[i].FriendshipLink.linkedNPCs = leftMember;
            }
        }
    }
}
