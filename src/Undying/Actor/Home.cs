/*
 * Rolls random home theft events and acts them out. It reads the house level's fixable parts,
 * defenses and storage boxes through services and GameWorldBase. Bind refreshes the power and
 * repair flags, then decides RandomEvent once, subject to a start day and a cooldown.
 * EventPerformance, called from elsewhere, applies that event. It can break one defense or remove
 * items from a storage box, then queues the robbery dialog with a TheftInfo. The saved Home actor
 * only stores when the last roll happened, in game seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using Undying.EventBus;
using Undying.GameCharacter;
using Undying.GameCharacter.Performance;
using static Undying.GameUI;
using Undying.Inventory;
using Undying.Service;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Object = UnityEngine.Object;
using Undying.Item;

namespace Undying.Actor
{
    /// <summary>
    /// The data sent to the robbery dialog. LostItems is only filled for failed defenses.
    /// </summary>
    public class TheftInfo
    {
        public TheftEventType EventType;
        public ItemDescription[] LostItems;
    }
    
    [Serializable]
    public class Home : GameActor
    {
        /// <summary>
        /// Game-time seconds of the last roll, checked against the cooldown in HandleRandomEvent.
        /// </summary>
        public uint lastCalculateTime;
    }

    public class HomeBehaviour : MonoActorBehaviour<Home>
    {
        [SerializeField] int startHappenDay = 36;
        /// <summary>
        /// Cooldown between rolls, in game days; HandleRandomEvent multiplies it by 3600 * 24.
        /// </summary>
        [SerializeField] float calculateTime;
        [SerializeField] float thiefAppearRate = 0.5f;
        [SerializeField] AnimationCurve stealRatioCurve;
        [SerializeField] AnimationCurve stealRatioTimeMultipleCurve;
        [SerializeField] float breakDefenseRate = 0.5f;
        /// <summary>
        /// Debug switch. It skips the day and cooldown gates, forces DefendFail, and fixes the
        /// steal ratio at 0.1.
        /// </summary>
        [SerializeField] bool thiefAlwaysHappen = false;
        [SerializeField] IntVariable currentBrokenCount;

        [SerializeField] int maxStealValue = 100;
        
        [SerializeField] HomePowerSource powerSource;
        [SerializeField] StringConstant powerOutageEvent;
        [SerializeField] BoolVariable houseHasPower;
        [SerializeField] BoolVariable houseAllFixed;
        [SerializeField] StringConstant fixEvent;

        public TheftEventType RandomEvent { get; private set; }
        string log;
        Home home;


        /// <summary>
        /// The house flags are refreshed before the roll, and the roll happens once per bind.
        /// </summary>
        public override void Bind(Home actor)
        {
            home = actor;
            UpdateHouseStates();
            HandleRandomEvent();
        }

        public override Home Get_NewActor()
        {
            var serverTime = TimeService.GetGameTotalSeconds();
            return new Home()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                lastCalculateTime = serverTime
            };
        }

        /// <summary>
        /// Registering the fix event keeps houseHasPower and houseAllFixed current after repairs.
        /// OnDestroy removes the same handler.
        /// </summary>
        void Start()
        {
            EventBusSystem.Instance.Register(fixEvent.Value, OnFixEvent);
        }

        void OnDestroy()
        {
            EventBusSystem.Instance.Unregister(fixEvent.Value, OnFixEvent);
        }

        private void OnFixEvent(object[] args)
        {
            UpdateHouseStates();
        }

        /// <summary>
        /// Unless thiefAlwaysHappen is set, it leaves RandomEvent unchanged before startHappenDay
        /// or while the cooldown runs. For example, with calculateTime 1 a new roll needs 86400
        /// game seconds since the last one. Only a roll that gets through resets the timestamp.
        /// </summary>
        void HandleRandomEvent()
        {
            uint currentTime = TimeService.GetGameTotalSeconds();
            float elapsedTime = currentTime - home.lastCalculateTime;
            var currentDay = TimeService.GetCurrentDay();
            bool stealStart = currentDay >= startHappenDay;
            
            if (!thiefAlwaysHappen)
            {
                if (!stealStart)
                {
                    log = "未到发生时候";
                    return;
                }

                if (elapsedTime < calculateTime * 3600 * 24)
                {
                    log = "冷却中";
                    return;
                }
            }

            home.lastCalculateTime = currentTime;
            RandomEvent = CalculateRandomEvent();
        }

        /// <summary>
        /// It first writes the broken-part count to its shared variable. A thief then appears with
        /// chance thiefAppearRate, and is repelled with chance equal to the share of fixed
        /// defenses. For example, rate 0.5 with 3 of 4 defenses fixed gives 0.5 * 0.75 = 0.375
        /// repelled, and half of those also break a defense when breakDefenseRate is 0.5.
        /// </summary>
        private TheftEventType CalculateRandomEvent()
        {
            currentBrokenCount.Value = HomeService.GetCurrentBrokenCount();
            if (thiefAlwaysHappen)
            {
                return TheftEventType.DefendFail;
            }
            
            if (UnityEngine.Random.Range(0f, 1f) < thiefAppearRate)
            {
                var fixedRatio = (float) HomeService.GetFixedDefenseCount() / HomeService.GetTotalDefenseCount();
                if (HomeService.GetFixedDefenseCount() > 0 && UnityEngine.Random.Range(0f, 1f) < fixedRatio)
                {
                    return UnityEngine.Random.Range(0f, 1f) < breakDefenseRate
                        ? TheftEventType.DefendSuccessAndBreakDefense
                        : TheftEventType.DefendSuccess;
                }

                // Whether Cody stayed home only changes which failure type is reported; both
                // failure types steal items in EventPerformance.
                return CodyService.StayHome ? TheftEventType.DefendFailEventCodyStayHome : TheftEventType.DefendFail;
            }

            return TheftEventType.PeaceDay;
        }

        bool CheckHouseHasPower()
        {
            return powerSource.CanProvidePower;
        }

        /// <summary>
        /// Returns true when the house level is not loaded or none of its FixableActors is broken.
        /// </summary>
        bool CheckHouseAllFixed()
        {
            var allFixed = true;
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var level))
            {
                foreach (var actor in level.Actors)
                {
                    if (actor.Value is FixableActor fixableActor && !fixableActor.Fine)
                    {
                        allFixed = false;
                        break;
                    }
                }
            }

            return allFixed;
        }

        void UpdateHouseStates()
        {
            houseHasPower.Value = CheckHouseHasPower();
            houseAllFixed.Value = CheckHouseAllFixed();
        }

        /// <summary>
        /// Steals from one randomly chosen storage box in the house level and adds up the stolen
        /// counts per item id. The result is empty when the level is missing or has no storage
        /// boxes.
        /// </summary>
        ItemDescription[] LostItems(float stealRatio)
        {
            var itemDic = new Dictionary<string, int>();
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var level))
            {
                var storageBoxes = level.Actors.Values.Where(x => x is HomeStorageBox).Cast<HomeStorageBox>().ToArray();
                if (storageBoxes.Length == 0)
                {
                    return Array.Empty<ItemDescription>();
                }

                var randomIndex = UnityEngine.Random.Range(0, storageBoxes.Length);
                var targetStorageBox = storageBoxes[randomIndex];
                var description = RandomRemoveItems(targetStorageBox, stealRatio, maxStealValue);
                foreach (var item in description)
                {
                    if (itemDic.ContainsKey(item.ItemId))
                    {
                        itemDic[item.ItemId] += item.Count;
                    }
                    else
                    {
                        itemDic[item.ItemId] = item.Count;
                    }
                }
            }

            var result = new List<ItemDescription>();
            foreach (var pair in itemDic)
            {
                result.Add(new ItemDescription
                {
                    ItemId = pair.Key,
                    Count = pair.Value,
                });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Removes random single units from the box until the stolen value reaches totalValue *
        /// stealRatio, capped at maxValue. Slots whose item value is negative are never taken.
        /// Value 0 items can be taken but add nothing. At most 3 distinct item ids are taken, and
        /// each unit is drawn at most once. The last unit may push the total past the target, for
        /// example target 60 with units worth 25 takes 3 units for 75.
        /// </summary>
        ItemDescription[] RandomRemoveItems(HomeStorageBox storageBox, float stealRatio, int maxValue)
        {
            var itemDic = new Dictionary<string, int>();
            float totalValue = CalculateTotalValue(storageBox);
            var itemIndexes = new List<int>();
            var itemCanStolenIndex = new List<int>();
            for (int i = 0; i < storageBox.slots.Count; i++)
            {
                HomeStorageBoxSlot slot = storageBox.slots[i];
                if (!slot.IsEmpty() && ItemService.GetItemPrototypeByItemId(slot.GetItemId())._Itemvalue >= 0)
                {
                    itemCanStolenIndex.Add(i);
                }
            }
            itemCanStolenIndex.Sort((a, b) =>
            {
                var slotA = storageBox.slots[a];
                var slotB = storageBox.slots[b];
                var upA = ItemService.GetItemPrototypeByItemId(slotA.GetItemId())._Itemvalue;
                var upB = ItemService.GetItemPrototypeByItemId(slotB.GetItemId())._Itemvalue;
                return Comparer<int>.Default.Compare(upA, upB);
            });
            for (int i = 0; i < itemCanStolenIndex.Count; i++)
            {
                var index = itemCanStolenIndex[i];
                var slot = storageBox.slots[index];
                for (int j = 0; j < slot.GetCount(); j++)
                {
                    // One list entry per unit in the slot, so a stack is more likely to be hit in
                    // proportion to its size.
                    itemIndexes.Add(index);
                }
            }

            float targetValue = Mathf.Clamp(totalValue * stealRatio, 0, maxValue);
            float removedValue = 0;
            while (removedValue < targetValue && itemIndexes.Count != 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, itemIndexes.Count);
                int slotIndex = itemIndexes[randomIndex];
                var item = storageBox.slots[slotIndex].GetItem();
                // Once 3 ids are taken, units of any other id are dropped from the pool and the
                // box is left unchanged.
                if (itemDic.Count >= 3 && !itemDic.ContainsKey(item.itemId))
                {
                    itemIndexes.RemoveAt(randomIndex);
                    continue;
                }
                if (item.count > 0)
                {
                    var itemData = ItemService.GetItemPrototypeByItemId(item.itemId);
                    removedValue += itemData._Itemvalue;
                    item.count--;
                    if (itemDic.ContainsKey(item.itemId))
                    {
                        itemDic[item.itemId]++;
                    }
                    else
                    {
                        itemDic[item.itemId] = 1;
                    }
                    if (item.count <= 0)
                    {
                        // An emptied slot becomes ItemInfo.Null, and the updated item is written
                        // back to the slot with SetItem.
                        item = ItemInfo.Null;
                    }
                }
                storageBox.slots[slotIndex].SetItem(item);
                itemIndexes.RemoveAt(randomIndex);
            }
            var result = new List<ItemDescription>();
            foreach (var pair in itemDic)
            {
                result.Add(new ItemDescription
                {
                    ItemId = pair.Key,
                    Count = pair.Value,
                });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Sums count times item value over the non-empty slots.
        /// </summary>
        float CalculateTotalValue(HomeStorageBox storageBox)
        {
            float value = 0;
            foreach (var slot in storageBox.slots)
            {
                var item = slot.Item;
                if (!item.Equals(ItemInfo.Null))
                {
                    var itemData = ItemService.GetItemPrototypeByItemId(item.itemId);
                    value += item.count * itemData._Itemvalue;
                }
            }

            return value;
        }

        /// <summary>
        /// Multiplies a curve of the broken share of fixable weight by a curve of how many days the
        /// player was away. For example, 2 of 8 weight broken gives ratio 0.25, and 1.5 days away
        /// gives days 1.5. If no fixable actors are found, the ratio is 0.
        /// </summary>
        float CalculateStealRatio(uint leaveHomeTime)
        {
            float brokenWeight = 0;
            float weight = 0;
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var level))
            {
                foreach (var actor in level.Actors)
                {
                    if (actor.Value is FixableActor fixableActor)
                    {
                        if (!fixableActor.Fine)
                        {
                            brokenWeight += fixableActor.Weight;
                        }

                        weight += fixableActor.Weight;
                    }
                }
            }

            float ratio = weight == 0 ? 0 : brokenWeight / weight;
            float days = (float)leaveHomeTime / TimeService.SecondsPerDay;
            return stealRatioCurve.Evaluate(ratio) * stealRatioTimeMultipleCurve.Evaluate(days);
        }

        /// <summary>
        /// For every event other than Null it clears leaveHomeTime, queues the dialog if a
        /// PerformanceSystem exists, and fires the Cody affection event. The performance counts as
        /// finished once the dialog is no longer showing.
        /// </summary>
        public void EventPerformance()
        {
            var eventType = RandomEvent;
            if (eventType == TheftEventType.Null)
            {
                return;
            }
            log = eventType.ToString();

            TheftInfo theftInfo = new TheftInfo
            {
                EventType = eventType,
            };
            if (RandomEvent == TheftEventType.DefendSuccessAndBreakDefense)
            {
                // This goes through HomeService; the items are left untouched.
                HomeService.RandomBreakOneDefense();
            }
            else if (eventType == TheftEventType.DefendFail ||
                eventType == TheftEventType.DefendFailEventCodyStayHome)
            {
                var stealRatio = CalculateStealRatio(GameWorldBase.Instance.leaveHomeTime);
                if (thiefAlwaysHappen)
                {
                    stealRatio = .1f;
                }
                var lostItems = LostItems(stealRatio);
                theftInfo.LostItems = lostItems;
                var message = $"发生盗窃,丢失率{stealRatio},丢失的物品如下:\n";
                foreach (var item in lostItems)
                {
                    message += $"{item.ItemId} x {item.Count} \n";
                }
                Debug.Log(message);
            }

            GameWorldBase.Instance.leaveHomeTime = 0;
            var customPerformance = new CustomPerformance(
                () =>
                {
                    GameUI.Instance.Dialog.Show("Dialog_BeingRobbed").SendData(theftInfo);
                },
                () => !GameUI.Instance.Dialog.IsShow("Dialog_BeingRobbed"));
            if (PerformanceSystem.Instance != null)
            {
                PerformanceSystem.Instance.AddPerformanceToQueue(customPerformance);
            }

            CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.PlayerRob);
        }
    }
}
