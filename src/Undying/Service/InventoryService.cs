/*
 * Static inventory facade held in a ScriptableObject asset, coordinating item counting, taking and
 * receiving across the team's common inventory, HomeStorageBox actors in each level of
 * GameWorldBase.Instance.levels, and the Car container. Many calls forward to static delegate
 * fields that must be assigned before use; the rest work directly on slot lists and containers. To
 * take items, callers first check a combined count, then drain the common inventory before storage
 * boxes, merging endurance as a count-weighted average. The generic slot helpers copy each slot
 * out of the list, change it and write it back, which is required when T is a struct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.World;
using UnityEngine;
using UnityEngine.Scripting;


namespace Undying.Service
{
    /// <summary>
    /// All members are static, so the asset instance created from this menu entry carries no state
    /// of its own.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Services/InventoryService")]
    public class InventoryService : ScriptableObject
    {
        /// <summary>
        /// Each delegate backs one static wrapper below. Only the CommonInventory getter,
        /// ShowReceiveItem and TryDiscoverNewItem use null-conditional calls; every other wrapper
        /// calls its delegate directly, so an unassigned delegate throws NullReferenceException.
        /// </summary>
        public static Action<IChangeEquipmentRequest> AddChangeEquipmentRequestImpl;
        public static Func<string, int> GetCommonInventoryItemCountWithGroupIdImpl;
        public static Func<string, int> GetCommonInventoryItemCountWithGroupIdConsiderEnduranceImpl;
        public static Func<string, string[], int> GetStorageBoxItemCountWithGroupIdImpl;
        public static Func<string, int, ItemInfo> ProvideTeamItemImpl;
        public static Func<string, int, string[], ItemInfo[]> ProvideTeamGroupItemImpl;
        public static Func<string, float, bool> CostEnduranceTeamImpl;
        public static Func<string, ItemReference> FindFirstMostDurableItemFromTeamImpl;
        public static Func<string, ItemReference> GetOneItemFromTeamImpl;
        public static Func<ItemReference, MemberType> GetCharacterEquippedWithThisItemImpl;
        public static Func<int> GetSupplyFoodCountTeamImpl;
        public static Func<int> GetSupplyWaterCountTeamImpl;
        public static Func<int> GetSupplyMedCountTeamImpl;
        public static Func<float> GetAnlingWeaponTotalEnduranceImpl;
        public static Func<float> GetCodyWeaponTotalEnduranceImpl;
        public static Func<CommonInventory> GetCommonInventoryImpl;
        public static Action RefreshInventorySlotCountImpl;
        public static Func<string, int> GetCanReceiveItemCountImpl;
        public static Action UpgradeBagImpl;
        public static Func<int> GetBagLevelImpl;
        public static Func<float> GetIncreaseStackCountPercentImpl;
        public static Action<string, int> ShowReceiveItemImpl;
        public static Func<int> GetTeamSlotCountImpl;
        public static Func<int> GetTeamNonEmptySlotCountImpl;
        public static Func<ConsumeItemData[]> GetUpgradeConsumeMatsImpl;
        public static Func<int, (string, string)> GetUpgradeInventoryStringImpl;
        public static Func<bool> GetInventoryCanUpgradeImpl;
        public static Func<int, string> GetUpgradeInventoryTitleTermImpl;
        public static Action<string> CheckedNewDiscoveredItemImpl;
        public static Action<string> TryDiscoverNewItemImpl;
        public static Func<string, (bool, bool)> GetItemDiscoverStatusImpl;

        /// <summary>
        /// Yields null while GetCommonInventoryImpl is unassigned, and methods here dereference it
        /// without a check, so the delegate must be set before any count, provide or stack-size
        /// call.
        /// </summary>
        public static CommonInventory CommonInventory
        {
            get { return GetCommonInventoryImpl?.Invoke(); }
        }

        /// <summary>
        /// Scratch lists reused by FindItemsFromTeamAndHomeNonAlloc so the search does not allocate
        /// each call; the numbers are only initial capacities. Being shared statics, their contents
        /// are overwritten by every call, and results reach callers only through the list they pass
        /// in.
        /// </summary>
        private static readonly List<IItemContainer> TempContainers = new List<IItemContainer>(10);
        private static readonly List<ItemInfo> TempItemList = new List<ItemInfo>(1000);

        /// <summary>
        /// Adds the common inventory count to the HomeStorageBox slots of each listed level. Car
        /// slots are added once if either house level is listed. Example: common 3, one listed
        /// level holding 2, plus "AnLing_House_L1" with boxes holding 4 and the car holding 1,
        /// gives 3+2+4+1 = 10. With null levels only the common inventory counts.
        /// </summary>
        public static int GetInventoryItemCount(string itemId, string[] storageBoxSearchLevels = null)
        {
            // In cheat mode every count reads 999, so any check against it passes for requests up
            // to 999.
            if (GameSetting.CheatMode)
                return 999;

            var suppliesCount = CommonInventory.GetCanProvideCount(itemId);
            var storageCount = 0;

            if (storageBoxSearchLevels != null)
            {
                // A level id not found in GameWorldBase.Instance.levels adds 0, because
                // GetLevelHomeStorageBox then returns an empty list.
                storageCount = storageBoxSearchLevels.Sum(levelId => GetLevelStorageItemCountWithPredicate(levelId, x => x == itemId));
                //额外判定黑头箱子
                if (storageBoxSearchLevels.Contains("AnLing_House_L1") || storageBoxSearchLevels.Contains("AnLing_House_L2"))
                    storageCount += GetLevelCarStorageItemCount(x => x == itemId);
            }

            return suppliesCount + storageCount;
        }

        /// <summary>
        /// Only the common inventory part honours considerEndurance; storage box and car slots are
        /// counted by slot count either way.
        /// </summary>
        public static int GetInventoryItemCount(string itemId, bool considerEndurance, string[] storageBoxSearchLevels = null)
        {
            if (GameSetting.CheatMode)
                return 999;

            var suppliesCount = CommonInventory.GetCanProvideCount(itemId, considerEndurance);
            var storageCount = 0;
            if (storageBoxSearchLevels != null)
            {
                storageCount = storageBoxSearchLevels.Sum(levelId => GetLevelStorageItemCountWithPredicate(levelId, x => x == itemId));
                //额外判定黑头箱子
                if (storageBoxSearchLevels.Contains("AnLing_House_L1") || storageBoxSearchLevels.Contains("AnLing_House_L2"))
                    storageCount += GetLevelCarStorageItemCount(x => x == itemId);
            }

            return suppliesCount + storageCount;
        }

        /// <summary>
        /// Group lookups have no local implementation; the delegate resolves groupId to items and
        /// counts them.
        /// </summary>
        public static int GetCommonInventoryItemCountWithGroupId(string groupId)
        {
            return GetCommonInventoryItemCountWithGroupIdImpl.Invoke(groupId);
        }

        public static int GetCommonInventoryItemCountWithGroupIdConsiderEndurance(string groupId)
        {
            return GetCommonInventoryItemCountWithGroupIdConsiderEnduranceImpl.Invoke(groupId);
        }

        public static int GetStorageBoxItemCountWithGroupId(string groupId, string[] storageBoxSearchLevels)
        {
            return GetStorageBoxItemCountWithGroupIdImpl.Invoke(groupId, storageBoxSearchLevels);
        }

        /// <summary>
        /// Sums matching slots of every HomeStorageBox in the listed levels. Unlike
        /// GetInventoryItemCount, the car slots are added whenever searchLevels is non-null,
        /// including an empty array, whichever levels are listed; a null array returns 0.
        /// </summary>
        public static int GetStorageBoxItemCount(string itemId, string[] searchLevels)
        {
            var storageBoxItemCount = 0;
            if (searchLevels != null)
            {
                foreach (string levelId in searchLevels)
                {
                    // Unknown level ids are skipped, and the null-conditional ForEach tolerates a
                    // null level stored under a known id.
                    if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
                    {
                        level?.ForEach(x =>
                        {
                            if (x is not HomeStorageBox box)
                                return;

                            storageBoxItemCount += box.slots
                                .Where(slot => slot.GetItemId() == itemId)
                                .Sum(slot => slot.GetCount());
                        });
                    }
                }

                storageBoxItemCount += GameWorldBase.Instance.Car.slots
                    .Where(slot => slot.GetItemId() == itemId)
                    .Sum(slot => slot.GetCount());
            }

            return storageBoxItemCount;
        }

        /// <summary>
        /// Looks only at the current level's HomeStorageBox actors and folds their items into one
        /// entry per itemId with the summed count. Each result is rebuilt from id and total count
        /// alone, so per-stack endurance and guid are not carried over.
        /// </summary>
        public static ItemInfo[] GetAllStorageBoxItems()
        {
            var dic = new Dictionary<string, int>();
            string levelId = LevelService.GetCurrentLevelId();

            if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
            {
                level?.ForEach(x =>
                {
                    if (x is not HomeStorageBox box)
                        return;

                    foreach (ItemInfo itemInfo in box.GetAllItem())
                    {
                        if (dic.ContainsKey(itemInfo.itemId))
                            dic[itemInfo.itemId] += itemInfo.count;
                        else
                            dic[itemInfo.itemId] = itemInfo.count;
                    }
                });
            }

            return dic.Select(x => ItemService.CreateItemInfo(x.Key, x.Value)).ToArray();
        }

        /// <summary>
        /// Performs no count check itself; both callers confirm the common inventory count before
        /// reaching it.
        /// </summary>
        private static ItemInfo ProvideInventoryItem(string itemId, int count)
        {
            return ProvideTeamItemImpl.Invoke(itemId, count);
        }

        /// <summary>
        /// Takes up to count items from storage boxes, level by level. The total and remaining
        /// count carry across levels, so items taken from every level are returned together, even
        /// if the full count is not reached.
        /// </summary>
        private static ItemInfo ProvideStorageBoxItem(string itemId, int count, string[] storageSearchLevels)
        {
            // Returns the level's HomeStorageBox actors, then the car for the two house levels, so
            // in those levels the car is drained only after the boxes.
            List<IStorageBox> RetrieveHomeStorageBoxes(Level level)
            {
                var list = new List<IStorageBox>();
                level.ForEach(x =>
                {
                    if (x is HomeStorageBox box)
                        list.Add(box);
                });

                if (level.levelId is "AnLing_House_L1" or "AnLing_House_L2")
                {
                    list.Add(GameWorldBase.Instance.Car);
                }

                return list;
            }

            // The first contribution is adopted as is; later ones merge by count-weighted
            // endurance. Example: 2 at endurance 50 already held plus 3 at 100 gives 5 at (100 +
            // 300) / 5 = 80.
            void AddStorageBoxItem(ref ItemInfo item, ItemInfo currentStorageBoxItem)
            {
                if (item.Equals(ItemInfo.Null))
                {
                    item = currentStorageBoxItem;
                    return;
                }

                var totalCount = item.count + currentStorageBoxItem.count;
                var endurance = (item.count * item.endurance + currentStorageBoxItem.count * currentStorageBoxItem.endurance) / totalCount;
                item = ItemService.CreateItemInfo(item.itemId, totalCount, endurance);
            }

            var storageBoxes = new List<IStorageBox>();
            ItemInfo totalItem = ItemInfo.Null;
            int remainProvideCount = count;
            // TryProvideInventoryItem reaches this only when GetStorageBoxItemCount is positive,
            // which requires a non-null array, so the foreach has an array to walk.
            foreach (string levelId in storageSearchLevels)
            {
                if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
                {
                    // The same list is cleared and refilled for each level so boxes from earlier
                    // levels are not visited twice.
                    storageBoxes.Clear();
                    storageBoxes.AddRange(RetrieveHomeStorageBoxes(level));

                    foreach (IStorageBox storageBox in storageBoxes)
                    {
                        IItemProvider itemProvider = storageBox;
                        int currentBoxCount = itemProvider.GetCanProvideCount(itemId);
                        // Caps each take at what the box holds. Example: 5 still needed, box holds
                        // 2, so 2 are taken and 3 remain for the next box.
                        int currentProvideCount = Mathf.Min(remainProvideCount, currentBoxCount);
                        itemProvider.TryProvideItem(itemId, currentProvideCount, out var currentStorageBoxItem);
                        AddStorageBoxItem(ref totalItem, currentStorageBoxItem);
                        remainProvideCount -= currentProvideCount;

                        // Each take is at most the remaining count, so remainProvideCount never
                        // goes below zero and reaching exactly 0 ends the search.
                        if (remainProvideCount == 0)
                            return totalItem;
                    }
                }
            }

            return totalItem;
        }

        /// <summary>
        /// Checks the common inventory alone, because GetInventoryItemCount is called without
        /// storage levels, before forwarding to ProvideTeamItemImpl; on false, itemInfo stays
        /// ItemInfo.Null.
        /// </summary>
        private static bool TryProvideTeamItem(string itemId, int count, out ItemInfo itemInfo)
        {
            itemInfo = ItemInfo.Null;
            if (GetInventoryItemCount(itemId) < count)
                return false;

            itemInfo = ProvideInventoryItem(itemId, count);
            return true;
        }

        /// <summary>
        /// Verifies every entry in a first pass before taking anything, so a shortfall of any one
        /// item returns false with nothing removed. Entries that repeat an itemId are each checked
        /// against the full stock, so the second pass can then return false after earlier entries
        /// were taken, leaving providedItems null.
        /// </summary>
        public static bool TryProvideCommonInventoryItems(ItemInfo[] needProvideItems, out ItemInfo[] providedItems)
        {
            providedItems = null;
            var res = new List<ItemInfo>();
            foreach (ItemInfo item in needProvideItems)
            {
                if (GetInventoryItemCount(item.itemId) < item.count)
                    return false;
            }

            foreach (ItemInfo item in needProvideItems)
            {
                if (TryProvideTeamItem(item.itemId, item.count, out var itemInfo))
                    res.Add(itemInfo);
                else
                    return false;
            }

            providedItems = res.ToArray();
            return true;
        }

        /// <summary>
        /// storageBoxSearchLevels may be null and is handed to the storage group delegate
        /// unchanged.
        /// </summary>
        public static int GetInventoryItemCountWithGroupId(string groupId, string[] storageBoxSearchLevels = null)
        {
            var commonItemCount = GetCommonInventoryItemCountWithGroupId(groupId);
            var storageItemCount = GetStorageBoxItemCountWithGroupId(groupId, storageBoxSearchLevels);
            return commonItemCount + storageItemCount;
        }

        public static int GetInventoryItemCountWithGroupIdConsiderEndurance(string groupId, string[] storageBoxSearchLevels = null)
        {
            var commonItemCount = GetCommonInventoryItemCountWithGroupIdConsiderEndurance(groupId);
            var storageItemCount = GetStorageBoxItemCountWithGroupId(groupId, storageBoxSearchLevels);
            return commonItemCount + storageItemCount;
        }

        /// <summary>
        /// Checks the combined total first. If the common inventory alone covers the request,
        /// everything comes from it; otherwise all of it is taken and the rest comes from storage
        /// boxes, merged by count-weighted endurance. Example: need 5, common has 2 at 100, boxes
        /// have 4 at 40; take 2, then 3 from boxes, giving 5 at (200 + 120) / 5 = 64.
        /// </summary>
        public static bool TryProvideInventoryItem(string itemId, int shouldProvideCount, string[] storageSearchLevels, out ItemInfo itemInfo)
        {
            if (GameSetting.CheatMode)
            {
                // Cheat mode makes a fresh item of the requested count and removes nothing from
                // any container.
                itemInfo = ItemService.CreateItemInfo(itemId, shouldProvideCount);
                return true;
            }

            itemInfo = ItemInfo.Null;
            var totalStackableCount = GetInventoryItemCount(itemId, storageSearchLevels);
            if (totalStackableCount < shouldProvideCount)
            {
                Debug.Log($"道具消耗失败，数量不够 : {totalStackableCount}/{shouldProvideCount}");
                return false;
            }

            if (GetInventoryItemCount(itemId) >= shouldProvideCount)
            {
                itemInfo = ProvideInventoryItem(itemId, shouldProvideCount);
                return true;
            }
            else
            {
                // Starts from a zero-count item with the same id so MergeItem accepts it; merging
                // 0 units with c units at endurance e yields exactly c at e.
                itemInfo = ItemService.CreateItemInfo(itemId, 0, 0);
                var remainCount = shouldProvideCount;
                var inventoryCount = GetInventoryItemCount(itemId);
                if (inventoryCount > 0)
                {
                    // In this branch the common inventory holds less than requested, so the
                    // minimum is always inventoryCount and the whole common stock is taken.
                    var provideInventoryCount = Mathf.Min(inventoryCount, remainCount);
                    ItemInfo provideInventoryItem = InventoryService.ProvideInventoryItem(itemId, provideInventoryCount);
                    itemInfo = MergeItem(itemInfo, provideInventoryItem);
                    remainCount -= provideInventoryItem.count;
                }


                // The storage count is read after the common inventory was drained; storage boxes
                // were untouched, so it still matches the earlier combined check.
                var storageBoxCount = GetStorageBoxItemCount(itemId, storageSearchLevels);
                if (remainCount > 0 && storageBoxCount > 0)
                {
                    var provideStorageBoxCount = Mathf.Min(storageBoxCount, remainCount);
                    var provideStorageBoxItem = ProvideStorageBoxItem(itemId, provideStorageBoxCount, storageSearchLevels);
                    remainCount -= provideStorageBoxItem.count;
                    itemInfo = MergeItem(itemInfo, provideStorageBoxItem);
                }

                return true;
            }
        }

        /// <summary>
        /// Passes null levels, so only the common inventory is counted and used.
        /// </summary>
        public static bool TryProvideInventoryItem(string itemId, int shouldProvideCount, out ItemInfo itemInfo)
        {
            return TryProvideInventoryItem(itemId, shouldProvideCount, null, out itemInfo);
        }

        public static bool TryProvideInventoryItem(ItemMaterial itemMaterial, string[] storageSearchLevels, out ItemInfo itemInfo)
        {
            return TryProvideInventoryItem(itemMaterial.itemId, itemMaterial.count, storageSearchLevels, out itemInfo);
        }

        public static ItemInfo[] ProvideInventoryGroupItem(string groupId, int count, string[] storageSearchLevels = null)
        {
            return ProvideTeamGroupItemImpl(groupId, count, storageSearchLevels);
        }

        /// <summary>
        /// Moves as many units as fit from one slot into another. It does nothing when the target
        /// holds a different item or the item's stack size is 1. The target container's stack size
        /// for the item limits the move; the receive result is discarded.
        /// </summary>
        public static void TwoSlotMerge(ItemSlotReference fromSlot, ItemSlotReference toSlot)
        {
            if (!toSlot.GetItemSlot().IsEmpty() && fromSlot.ItemId != toSlot.ItemId)
                return;
            if (ItemService.GetItemPrototypeByItemId(fromSlot.ItemId).GetStackCount() == 1)
                return;
            var itemId = fromSlot.ItemId;
            int transferCount;
            var stackCount = toSlot.slotContainer.GetStackCount(itemId);
            // For an empty target the transfer is at most one full stack, limited by
            // fromSlot.Count. Example: stack size 10, target holds 7, source holds 5, so 3 are
            // moved.
            if (toSlot.GetItemSlot().IsEmpty())
                transferCount = Mathf.Min(stackCount, fromSlot.Count);
            else
                transferCount = Mathf.Min(stackCount - toSlot.Count, fromSlot.Count);

            if (fromSlot.slotContainer.TryProvideItemAtSlot(fromSlot, transferCount, out var itemInfo))
                toSlot.slotContainer.TryReceiveItemAt(itemInfo, toSlot.SlotIndex, out _);
        }

        /// <summary>
        /// Returns one slot index per unit that would be placed, filling partly used slots of the
        /// same id first, then empty slots, and stopping at needCount. Example: stack 10, slot 0
        /// holds 7 of the item, slot 2 empty, needCount 5 gives [0,0,0,2,2]. A shorter array means
        /// not all units fit.
        /// </summary>
        public static int[] GetInsertIndexArray<T>(List<T> slots, string itemId, int needCount) where T : IItemSlot
        {
            var slotsCount = slots.Count;
            var prototypeById = ItemService.GetItemPrototypeByItemId(itemId);
            // Stack size always comes from CommonInventory, whatever list is passed, and is read
            // before the prototype null check, so CommonInventory must exist even for unknown ids.
            var stackCount = CommonInventory.GetStackCount(itemId);

            if (prototypeById == null)
                return Array.Empty<int>();

            var list = new List<int>();

            ///检测Slot道具数量
            for (var i = 0; i < slotsCount; i++)
            {
                var slot = slots[i];
                if (!slot.IsAvailable())
                    continue;
                if (slot.GetItemId() == itemId)
                {
                    var slotFreeSpace = InventoryService.GetSlotFreeSpace(slot, slot.GetItemId());
                    for (var k = 0; k < slotFreeSpace; k++)
                    {
                        // Testing before adding makes the array stop at exactly needCount entries.
                        if (list.Count >= needCount)
                            return list.ToArray();
                        list.Add(i);
                    }
                }
            }

            ///增加空槽位道具数量
            for (var i = 0; i < slotsCount; i++)
            {
                var slot = slots[i];
                if (!slot.IsAvailable())
                    continue;
                if (slot.IsEmpty())
                {
                    for (var k = 0; k < stackCount; k++)
                    {
                        if (list.Count >= needCount)
                            return list.ToArray();
                        list.Add(i);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// All or nothing: it writes slots only when every unit of item got an insert index and the
        /// item's slot limit would still hold. result lists the distinct indices changed; on false
        /// it stays null.
        /// </summary>
        public static bool TryReceiveItem<T>(List<T> slots, ItemInfo item, out int[] result) where T : IItemSlot
        {
            result = null;
            var indexHashSet = new HashSet<int>();

            if (ItemService.GetItemPrototypeByItemId(item.itemId) == null)
            {
                Debug.LogError("物品模板为空");
                return false;
            }

            // A guid is assigned when missing, so every slot copy made from item below carries the
            // same guid.
            if (string.IsNullOrEmpty(item.serializableGuid))
            {
                Guid g = Guid.NewGuid();
                item.serializableGuid = g.ToString();
            }

            var success = false;
            var itemId = item.itemId;
            var totalCount = item.count;
            var avgEndurance = item.endurance;

            var insertArray = InventoryService.GetInsertIndexArray(slots, itemId, totalCount);
            if (insertArray.Length == item.count)
            {
                // Slots the item would occupy: those already holding its id plus the distinct
                // empty slots about to be filled. Example: 2 existing slots and indices [4,4,5]
                // with 4 and 5 empty gives 4, which fails a limit of 3.
                var newSlotCount = InventoryService.FindAllSlot(slots, itemId).Count() + insertArray.Distinct().Count(i => slots[i].IsEmpty());
                var slotLimit = ItemService.GetItemPrototypeByItemId(itemId)._Slot_Limit;
                if (slotLimit > 0 && newSlotCount > slotLimit)
                    return false;

                // For a stack size of 1 the whole item goes into the first index only.
                if (ItemService.GetItemPrototypeByItemId(itemId).GetStackCount() <= 1)
                {
                    ///一格一个
                    var index = insertArray[0];
                    var slot = slots[index];
                    slot.SetItem(item);
                    slots[index] = slot;
                    indexHashSet.Add(insertArray[0]);
                }
                else
                {
                    // Each entry adds one unit, so a slot listed k times is updated k times, and
                    // its endurance becomes a running average: (n × e + incoming) / (n + 1).
                    // Example: 3 at 60 plus one at 100 gives 4 at 70.
                    foreach (int index in insertArray)
                    {
                        var slot = slots[index];
                        if (slot.IsEmpty())
                        {
                            // The first unit put into an empty slot is a copy with count 1 and the
                            // incoming endurance; later entries for that index take the averaging
                            // branch.
                            var newItem = item;
                            newItem.count = 1;
                            slot.SetItem(newItem);
                        }
                        else
                        {
                            var newItemCount = slot.GetCount() + 1;
                            var newAvgEndurance = (slot.GetCount() * slot.GetEndurance() + avgEndurance) / (slot.GetCount() + 1f);
                            var newItem = item;
                            newItem.count = newItemCount;
                            newItem.endurance = newAvgEndurance;
                            slot.SetItem(newItem);
                        }

                        indexHashSet.Add(index);
                        slots[index] = slot;
                    }
                }

                var count = InventoryService.FindAllSlot(slots, item.itemId).Count();
                var prototypeById = ItemService.GetItemPrototypeByItemId(item.itemId);
                // The slot limit was already checked before the slots were written, so this
                // check passes here.
                if (prototypeById._Slot_Limit <= 0 || count <= prototypeById._Slot_Limit)
                {
                    result = indexHashSet.ToArray();
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Collects indices whose item id matches, whether or not the slot is available. The
        /// indices are returned as a HashSet, which TryProvideItem walks in the set's enumeration
        /// order.
        /// </summary>
        public static IEnumerable<int> FindAllSlot<T>(List<T> slots, string itemId) where T : IItemSlot
        {
            var hashSet = new HashSet<int>();
            for (var i = 0; i < slots.Count; i++)
            {
                if (slots[i].GetItemId() == itemId)
                {
                    hashSet.Add(i);
                }
            }

            return hashSet;
        }

        /// <summary>
        /// Preserve keeps this method from being removed by Unity's managed code stripping. It
        /// searches the common inventory for the first slot holding the peach wood sword id and
        /// reports the item as a single-count copy with a refreshed guid.
        /// </summary>
        [Preserve]
        public static bool TryProvidePeachWoodSwordFromBag(out ItemInfo result)
        {
            result = ItemInfo.Null;
            var totalItemInfo = ItemInfo.Null;
            var targetIndex = 0;
            foreach (ItemSlotReference itemSlotReference in CommonInventory.GetAllSlotReference())
            {
                if (itemSlotReference.ItemId == "Item_Weapon_Melee_PeachWoodSword_T01")
                {
                    totalItemInfo = itemSlotReference.GetItemReference().GetItemInfo();
                    targetIndex = itemSlotReference.SlotIndex;
                    itemSlotReference.GetItemReference().ChangeCount(-1);
                    break;
                }
            }

            // When no slot matched, totalItemInfo is still ItemInfo.Null and the error branch logs
            // its count.
            if (totalItemInfo.count > 0)
            {
                InventoryService.ChangeSlotItemCount(CommonInventory.GetAllSlots().ToList(), targetIndex, -1);
                result = totalItemInfo;
                result.count = 1;
                result.RefreshGuid();
                return true;
            }
            else
            {
                Debug.LogError($"插槽里物品数量不足,存在:{totalItemInfo.count},要提供:{1}");
                return false;
            }
        }

        /// <summary>
        /// 从某一Slot容器取数据
        /// </summary>
        /// <param name="slots">Slot容器</param>
        /// <param name="itemId">取出道具Id</param>
        /// <param name="count">取出道具数量</param>
        /// <typeparam name="T">Slot类型</typeparam>
        /// <returns>提供道具</returns>
        public static bool TryProvideItem<T>(List<T> slots, string itemId, int count, out ItemInfo result) where T : IItemSlot
        {
            // Checks the total across matching slots, then drains them one after another, emptying
            // any slot that reaches zero. The result's endurance is the mean over every unit
            // taken. Example: slot A 2 at 80, slot B 3 at 40, count 4 gives 2 from A and 2 from B,
            // so 4 at (160 + 80) / 4 = 60.
            result = ItemInfo.Null;
            var success = false;
            var list = new List<ItemInfo>();
            var slotsNotEmpty = InventoryService.FindAllSlot(slots, itemId);
            var itemCount = InventoryService.GetCanProvideCount(slots, itemId);

            if (itemCount >= count)
            {
                foreach (int i in slotsNotEmpty)
                {
                    var left = count - list.Count;
                    if (left <= 0)
                        break;

                    var slot = slots[i];
                    var item = slot.GetItem();

                    // Takes what the slot holds or what is still missing, whichever is smaller.
                    var provideCount = Mathf.Min(slot.GetCount(), left);
                    item.count -= provideCount;
                    var newItem = item.count == 0 ? ItemInfo.Null : item;
                    slot.SetItem(newItem);

                    for (int j = 0; j < provideCount; j++)
                    {
                        // One single-unit entry is recorded per unit taken, so the later average
                        // weighs each unit equally.
                        list.Add(ItemService.CreateItemInfo(itemId, 1, item.endurance));
                    }

                    slots[i] = slot;
                }

                success = true;
            }

            if (success)
            {
                var pileEndurance = list.Sum(x => x.endurance) / list.Count;
                result = ItemService.CreateItemInfo(itemId, list.Count, pileEndurance);
                return true;
            }
            else
                return false;
        }

        public static bool TryProvideItemAtSlot<T>(List<T> slots, int slotIndex, int count, out ItemInfo result) where T : IItemSlot
        {
            // Fails for an empty slot or one holding fewer than count. Otherwise it removes count
            // through ChangeSlotItemCount and returns a copy of the slot's item with that count
            // and a refreshed guid, so it does not share identity with what stays in the slot.
            result = ItemInfo.Null;

            var item = slots[slotIndex].GetItem();
            if (item.Equals(ItemInfo.Null))
            {
                Debug.LogError("试图从一个空插槽提供物品");
                return false;
            }

            if (item.count >= count)
            {
                ChangeSlotItemCount(slots, slotIndex, -count);
                result = item;
                result.count = count;
                result.RefreshGuid();
                return true;
            }
            else
            {
                Debug.LogError($"插槽里物品数量不足,存在:{item.count},要提供:{count}");
                return false;
            }
        }

        /// <summary>
        /// 改变某一Slot容器下标对象个数
        /// </summary>
        /// <param name="slots">Slot容器</param>
        /// <param name="slotIndex">目标Slot,允许为Empty</param>
        /// <param name="countDelta">改变数量,如果超出范围,会裁减到边界数值</param>
        /// <typeparam name="T"></typeparam>
        public static void ChangeSlotItemCount<T>(List<T> slots, int slotIndex, int countDelta) where T : IItemSlot
        {
            // The clamp only enforces the lower bound, since the upper bound is the value itself;
            // nothing caps the count at the stack size. Example: count 3 with delta -5 gives -2,
            // clamped to 0, and the slot is set to ItemInfo.Null.
            var slot = slots[slotIndex];
            var item = slot.GetItem();
            item.count += countDelta;
            item.count = Mathf.Clamp(item.count, 0, item.count);
            var slotItemInfo = item.count == 0 ? ItemInfo.Null : item;
            slot.SetItem(slotItemInfo);
            slots[slotIndex] = slot;
        }

        /// <summary>
        /// 在Slot容器中获取存储物品个数
        /// </summary>
        /// <param name="slots">Slot容器</param>
        /// <param name="itemId">目标道具Id</param>
        /// <typeparam name="T">Slot类型</typeparam>
        /// <returns>数量</returns>
        public static int GetCanProvideCount<T>(List<T> slots, string itemId) where T : IItemSlot
        {
            // Counts every non-empty slot with the id, including slots that are not available.
            var count = 0;
            foreach (var slot in slots)
            {
                if (!slot.IsEmpty() && slot.GetItemId() == itemId)
                    count += slot.GetCount();
            }

            return count;
        }

        /// <summary>
        /// Does not check that the slot holds itemId; callers pass the slot's own id. Example:
        /// stack size 10 and 7 held leaves 3; an empty slot offers the full 10.
        /// </summary>
        public static int GetSlotFreeSpace(IItemSlot slot, string itemId)
        {
            var stackCount = CommonInventory.GetStackCount(itemId);
            if (slot.IsEmpty())
                return stackCount;
            return stackCount - slot.GetCount();
        }

        public static ItemReference FindFirstMostDurableItemFromTeam(string itemId)
        {
            return FindFirstMostDurableItemFromTeamImpl(itemId);
        }

        public static bool TryCostEnduranceTeam(string itemId, float cost)
        {
            return CostEnduranceTeamImpl.Invoke(itemId, cost);
        }

        //先进角色背包再进黑头箱子
        public static ItemReference FindItemFromTeamAndHome(Predicate<ItemInfo> matcher)
        {
            // Returns the first match, searching the common inventory first and then every
            // IItemContainer actor of "AnLing_House_L1" only. It returns ItemReference.Null when
            // nothing matches and builds new lists on every call.
            var allContainers = new List<IItemContainer> { CommonInventory };
            var containers = GetLevelItemContainers("AnLing_House_L1");
            allContainers.AddRange(containers);
            foreach (IItemContainer itemContainer in allContainers)
            {
                foreach (ItemReference itemReference in itemContainer.GetAllItemReference())
                {
                    if (matcher.Invoke(itemReference.GetItemInfo()))
                        return itemReference;
                }
            }

            return ItemReference.Null;
        }

        /// <summary>
        /// Clears the caller's list and fills it with every matching item. Besides the common
        /// inventory it searches only HomeStorageBox and DynamicDropContainer actors of
        /// "AnLing_House_L1", a narrower set than FindItemFromTeamAndHome, which takes every
        /// IItemContainer.
        /// </summary>
        public static void FindItemsFromTeamAndHomeNonAlloc(Predicate<ItemInfo> matcher, List<ItemInfo> list)
        {
            InventoryService.TempContainers.Clear();
            InventoryService.TempContainers.Add(InventoryService.CommonInventory);

            //不直接遍历全部世界容器：容器几千个会卡。
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var level))
            {
                //通过枚举level中的所有Actor,找到属于HomeStorageBox和DropContainer的物体
                level.ForEach(n =>
                {
                    switch (n)
                    {
                        case HomeStorageBox e:
                            InventoryService.TempContainers.Add(e);
                            break;
                        case DynamicDropContainer d:
                            InventoryService.TempContainers.Add(d);
                            break;
                    }
                });
            }

            list.Clear();
            foreach (IItemContainer itemContainer in InventoryService.TempContainers)
            {
                //调用IItemContainer中的的GetAllItemsNoAlloc方法获得当前容器中的所有物品,存储到静态列表InventoryService.TempItemList
                itemContainer.GetAllItemsNoAlloc(InventoryService.TempItemList);
                foreach (ItemInfo itemInfo in InventoryService.TempItemList)
                {
                    if (matcher.Invoke(itemInfo))
                        list.Add(itemInfo);
                }
            }
        }

        /// <summary>
        /// An unknown level id or a null level yields an empty list, so counting callers get 0 for
        /// it.
        /// </summary>
        private static List<HomeStorageBox> GetLevelHomeStorageBox(string levelId)
        {
            var list = new List<HomeStorageBox>();
            if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
            {
                level?.ForEach(x =>
                {
                    if (x is not HomeStorageBox box)
                        return;
                    list.Add(box);
                });
            }

            return list;
        }

        /// <summary>
        /// The predicate sees only non-empty slots, and each slot adds its full count. The car is
        /// not included; GetInventoryItemCount adds it separately.
        /// </summary>
        private static int GetLevelStorageItemCountWithPredicate(string levelId, Predicate<string> itemPredicate)
        {
            var storageBoxes = GetLevelHomeStorageBox(levelId);
            int givenItemCountInStorageBox = 0;
            foreach (HomeStorageBox storageBox in storageBoxes)
            {
                foreach (HomeStorageBoxSlot slot in storageBox.slots)
                {
                    if (!slot.IsEmpty() && itemPredicate(slot.GetItemId()))
                        givenItemCountInStorageBox += slot.GetCount();
                }
            }

            return givenItemCountInStorageBox;
        }

        private static int GetLevelCarStorageItemCount(Predicate<string> itemPredicate)
        {
            var all = GameWorldBase.Instance.Car.slots;
            var carStorageBoxItemCount = 0;
            foreach (var slot in all)
            {
                if (!slot.IsEmpty && itemPredicate(slot.GetItemId()))
                    carStorageBoxItemCount += slot.GetCount();
            }

            return carStorageBoxItemCount;
        }

        /// <summary>
        /// Counts items with a Hunger extension except drinkable water, so water counted by
        /// WaterPredicate is not counted as food as well. A null prototype would throw here.
        /// </summary>
        private static bool FoodPredicate(string itemId)
        {
            var extBase = ItemService.GetItemPrototypeByItemId(itemId);
            if (extBase.CheckExtType(ExtType.Hunger) && !ItemService.isDrinkableWater(itemId))
            {
                return true;
            }

            return false;
        }

        private static bool WaterPredicate(string itemId)
        {
            return ItemService.isDrinkableWater(itemId);
        }

        /// <summary>
        /// Among HEAL base-type items, only the three listed ids count as medicine supplies; every
        /// other HEAL item is excluded.
        /// </summary>
        private static bool MedPredicate(string itemId)
        {
            var itemBaseType = ItemService.GetItemPrototypeByItemId(itemId).BASETYPE;
            if (itemBaseType == BaseType.HEAL)
            {
                //筛去“HEAL”类型中的部分
                if (itemId is "Item_Medicine_Cheesecloth_T01" or "Item_Medicine_External_T01" or "Item_Medicine_Pill_T01")
                    return true;
            }

            return false;
        }

        public static int GetSupplyFoodCountTeam()
        {
            return GetSupplyFoodCountTeamImpl.Invoke();
        }

        public static int GetSupplyWaterCountTeam()
        {
            return GetSupplyWaterCountTeamImpl.Invoke();
        }

        public static int GetSupplyMedCountTeam()
        {
            return GetSupplyMedCountTeamImpl.Invoke();
        }

        /// <summary>
        /// Per-level supply counts cover HomeStorageBox slots only, never the car, unlike the team
        /// counts given by the delegates.
        /// </summary>
        public static int GetSupplyFoodCountStorage(string levelId)
        {
            return GetLevelStorageItemCountWithPredicate(levelId, FoodPredicate);
        }

        public static int GetSupplyWaterCountStorage(string levelId)
        {
            return GetLevelStorageItemCountWithPredicate(levelId, WaterPredicate);
        }

        public static int GetSupplyMedCountStorage(string levelId)
        {
            return GetLevelStorageItemCountWithPredicate(levelId, MedPredicate);
        }

        /// <summary>
        /// The main player's member type selects the weapon endurance delegate; any type other than
        /// Anling is given Cody's total.
        /// </summary>
        public static float GetMainPlayerWeaponEndurance()
        {
            return CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling
                ? GetAnlingWeaponTotalEnduranceImpl.Invoke()
                : GetCodyWeaponTotalEnduranceImpl.Invoke();
        }

        /// <summary>
        /// The mirror of GetMainPlayerWeaponEndurance: the partner gets whichever character's total
        /// the main player does not.
        /// </summary>
        public static float GetPartnerPlayerWeaponEndurance()
        {
            return CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling
                ? GetCodyWeaponTotalEnduranceImpl.Invoke()
                : GetAnlingWeaponTotalEnduranceImpl.Invoke();
        }

        /// <summary>
        /// Returns 999, the value cheat mode also uses for counts, when no gun is equipped or the
        /// gun is anything but the one handgun. For that handgun it counts its bullet type in the
        /// common inventory only, with no storage levels.
        /// </summary>
        public static int GetGunAmmoCount()
        {
            var itemRef = CharacterService.GetMainPlayer().GetEquipment(EquipmentSlotType.Gun);
            if (itemRef.Equals(ItemReference.Null))
                return 999;
            else
            {
                //目前需求为只计算某枪需要消耗的某种子弹类型
                if (itemRef.ItemId == "Item_Weapon_Range_Handgun_T01")
                    return GetInventoryItemCount("Item_Weapon_Ammo_Bullet_T01");
                return 999;
            }
        }

        /// <summary>
        /// Fails without change when the reference holds fewer than count. Otherwise it reduces the
        /// reference by count and hands back the same number of empty bottles.
        /// </summary>
        public static bool TryProvideWater(ItemReference itemRef, int count, IPlayer player, Transform dropAnchor = null, bool playAnim = true)
        {
            if (itemRef.Count < count)
                return false;

            itemRef.ChangeCount(-count);
            ReturnEmptyBottle(count, player, dropAnchor, playAnim);
            return true;
        }

        /// <summary>
        /// The bottles go to the player first, then the other team member, and are dropped on the
        /// ground only when neither accepts them: at dropAnchor if given, otherwise at a random
        /// point within radius 1 of the player.
        /// </summary>
        private static void ReturnEmptyBottle(int count, IPlayer player, Transform dropAnchor, bool playAnim)
        {
            var bottle = ItemService.CreateItemInfo("Item_Material_EmptyBottle_T01", count);
            if (!player.TryReceiveItem(bottle, out _))
            {
                var anotherPlayerType = player.GetMemberType() == MemberType.Anling ? MemberType.Cody : MemberType.Anling;
                var anotherPlayer = CharacterService.GetByMemberType(anotherPlayerType);
                if (anotherPlayer == null || !anotherPlayer.TryReceiveItem(bottle, out _))
                {
                    if (dropAnchor != null)
                        ItemService.DropItem(bottle, dropAnchor.position, playAnim);
                    else
                        ItemService.DropItemAtCircleRandom(bottle, player.Position, 1, playAnim);
                }
            }
        }

        public static int GetTeamSlotCount() => GetTeamSlotCountImpl.Invoke();
        public static int GetTeamNonEmptySlotCount() => GetTeamNonEmptySlotCountImpl.Invoke();

        public static bool TryReceiveTeamItem(ItemInfo item)
        {
            return CommonInventory.TryReceiveItem(item, out _);
        }

        public static void ReceiveInventoryItemAsMuchAsPossible(ItemInfo item, out ItemInfo restItem)
        {
            // Example: item of 10 with room for 6 receives a 6-unit copy under a fresh guid, and
            // restItem is 4 with the original guid. It relies on GetCanReceiveItemCount being
            // accurate, as the result of TryReceiveTeamItem is ignored.
            var needReceiveCount = item.count;
            var receiveCount = GetCanReceiveItemCount(item.itemId);
            var willReceiveCount = Mathf.Min(needReceiveCount, receiveCount);
            if (willReceiveCount > 0)
            {
                var willReceiveItem = item;
                willReceiveItem.RefreshGuid();
                willReceiveItem.count = willReceiveCount;
                TryReceiveTeamItem(willReceiveItem);
                needReceiveCount -= willReceiveCount;
            }

            if (needReceiveCount == 0)
                restItem = ItemInfo.Null;
            else
            {
                restItem = item;
                restItem.count = needReceiveCount;
            }
        }

        public static void ShowReceiveItem(string itemId, int count)
        {
            ShowReceiveItemImpl?.Invoke(itemId, count);
        }

        /// <summary>
        /// A missing main player or partner adds 0, so the total is what the present characters can
        /// take.
        /// </summary>
        public static int GetTeamCanReceiveItemCount(string itemId)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            IPartner partner = CharacterService.GetPartnerPlayer();
            var mainReceiveCount = 0;
            if (mainPlayer != null)
                mainReceiveCount = mainPlayer.GetCanReceiveCount(itemId);
            var partnerReceiveCount = 0;
            if (partner != null)
                partnerReceiveCount = partner.GetCanReceiveCount(itemId);
            return mainReceiveCount + partnerReceiveCount;
        }

        public static MemberType GetCharacterEquippedWithThisItem(ItemReference itemRef)
        {
            return GetCharacterEquippedWithThisItemImpl(itemRef);
        }

        public static void RefreshInventorySlotCount()
        {
            RefreshInventorySlotCountImpl();
        }

        public static int GetCanReceiveItemCount(string itemId)
        {
            return GetCanReceiveItemCountImpl.Invoke(itemId);
        }

        public static ConsumeItemData[] GetUpgradeConsumeMats()
        {
            return GetUpgradeConsumeMatsImpl();
        }

        public static (string title, string info) GetUpgradeInventoryString(int index)
        {
            return GetUpgradeInventoryStringImpl.Invoke(index);
        }

        public static string GetUpgradeInventoryTitleTerm(int index)
        {
            return GetUpgradeInventoryTitleTermImpl(index);
        }

        /// <summary>
        /// The slot count is refreshed after the upgrade so the new bag level's capacity takes
        /// effect.
        /// </summary>
        public static void UpgradeBag()
        {
            UpgradeBagImpl();
            RefreshInventorySlotCount();
        }

        public static int GetBagLevel()
        {
            return GetBagLevelImpl();
        }

        public static float GetIncreaseStackCountPercent()
        {
            return GetIncreaseStackCountPercentImpl.Invoke();
        }

        //库存是否能升级
        public static bool GetInventoryCanUpgrade()
        {
            return GetInventoryCanUpgradeImpl();
        }

        public static void CheckedNewDiscoveredItem(string itemId)
        {
            CheckedNewDiscoveredItemImpl(itemId);
        }

        public static void TryDiscoverNewItem(string itemId)
        {
            TryDiscoverNewItemImpl?.Invoke(itemId);
        }

        public static (bool, bool) GetItemDiscoverStatus(string itemId)
        {
            return GetItemDiscoverStatusImpl.Invoke(itemId);
        }

        /// <summary>
        /// Throws when the ids differ. Otherwise it returns a new item with summed count and
        /// count-weighted endurance. Example: 2 at 90 and 6 at 50 give 8 at (180 + 300) / 8 = 60.
        /// </summary>
        private static ItemInfo MergeItem(ItemInfo item1, ItemInfo item2)
        {
            if (item1.itemId != item2.itemId)
            {
                throw new Exception("ItemId不相同无法合并,itemid1:" + item1.itemId + ",itemid2:" + item2.itemId);
            }

            var count = item1.count + item2.count;
            var endurance = (item1.endurance * item1.count + item2.endurance * item2.count) / count;
            return ItemService.CreateItemInfo(item1.itemId, count, endurance);
        }

        private static IItemContainer[] GetLevelItemContainers(string levelId)
        {
            List<IItemContainer> containers = new List<IItemContainer>();
            GetLevelItemContainersNoAlloc(levelId, containers);
            return containers.ToArray();
        }

        /// <summary>
        /// Adds every actor of the level that implements IItemContainer, without clearing the list
        /// first; an unknown level id adds nothing.
        /// </summary>
        private static void GetLevelItemContainersNoAlloc(string levelId, List<IItemContainer> list)
        {
            if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
            {
                level?.ForEach(x =>
                {
                    if (x is not IItemContainer container)
                        return;
                    list.Add(container);
                });
            }
        }

        public static void AddChangeEquipmentRequest(IChangeEquipmentRequest request)
        {
            AddChangeEquipmentRequestImpl(request);
        }

        #region 整理库存_PileItem

        /// <summary>
        /// Fills each non-empty available slot by pulling the same id from other available slots,
        /// up to the free space GetFreeSpaceToStore reports, then sorts the list. Example: free
        /// space 4 and a later slot with 6 moves 4 and leaves 2 there; a source slot that fits
        /// completely is emptied.
        /// </summary>
        public static void PileItem<T>(List<T> slots, ISlotContainer slotContainer) where T : IItemSlot
        {
            for (var i = 0; i < slots.Count; i++)
            {
                T itemSlot = slots[i];
                if (itemSlot.IsEmpty())
                    continue;
                if (ISlotContainerExtension.GetFreeSpaceToStore(slotContainer, itemSlot.Item.itemId, itemSlot.Item.count) == 0)
                    continue;
                if (!itemSlot.IsAvailable())
                    continue;

                for (var j = 0; j < slots.Count; j++)
                {
                    if (i != j)
                    {
                        T nextItemSlot = slots[j];

                        if (nextItemSlot.IsEmpty())
                            continue;
                        if (ISlotContainerExtension.GetFreeSpaceToStore(slotContainer, nextItemSlot.Item.itemId, itemSlot.Item.count) == 0)
                            continue;
                        if (nextItemSlot.Item.itemId != itemSlot.Item.itemId)
                            continue;
                        if (!nextItemSlot.IsAvailable())
                            continue;

                        var freeSpace = ISlotContainerExtension.GetFreeSpaceToStore(slotContainer, itemSlot.Item.itemId, itemSlot.Item.count);
                        var nextItemCount = nextItemSlot.GetCount();

                        if (freeSpace >= nextItemCount)
                        {
                            var tempItem = itemSlot.GetItem();
                            tempItem.count += nextItemCount;
                            itemSlot.SetItem(tempItem);
                            nextItemSlot.SetItem(ItemInfo.Null);
                        }
                        else
                        {
                            var tempItem = itemSlot.GetItem();
                            tempItem.count += freeSpace;
                            itemSlot.SetItem(tempItem);

                            var nextTempItem = nextItemSlot.GetItem();
                            nextTempItem.count -= freeSpace;
                            nextItemSlot.SetItem(nextTempItem);
                        }
                    }
                }
            }

            // List.Sort is not stable, so slots the comparer ranks as equal, such as two empty
            // slots, may change places.
            slots.Sort(CompareStorageItem);
            //列表直接排序，不会重新分配内存
        }

        /// <summary>
        /// Generic forwarder so CompareStorageItem can be used as a Comparison&lt;T&gt; for any
        /// slot type.
        /// </summary>
        private static int CompareStorageItem<T>(T a, T b) where T : IItemSlot
        {
            return CompareStorageItem1(a, b);
        }

        /// <summary>
        /// Sorts available slots before unavailable ones, filled before empty, then by BASETYPE
        /// ascending, item value descending, id in ordinal order, and count descending. Example:
        /// two stacks of the same id holding 3 and 8 put the 8 first.
        /// </summary>
        private static int CompareStorageItem1(IItemSlot a, IItemSlot b)
        {
            //全部排序逻辑需要被写在这一个方法里面
            //为了性能着想,不能频繁调用不需要的方法去获取数据

            //可用->不可用
            if (!a.IsAvailable() && b.IsAvailable()) return 1;
            if (a.IsAvailable() && !b.IsAvailable()) return -1;

            //不为空->为空
            if (a.IsEmpty() && !b.IsEmpty()) return 1;
            if (!a.IsEmpty() && b.IsEmpty()) return -1;
            //两个都为空
            if (a.IsEmpty() && b.IsEmpty()) return 0;

            // Both slots are non-empty here, and their prototypes must exist or the comparisons
            // below throw.
            ItemData protoA = ItemService.GetItemPrototypeByItemId(a.GetItemId());
            ItemData protoB = ItemService.GetItemPrototypeByItemId(b.GetItemId());

            //类型
            var typeCompare = protoA.BASETYPE.CompareTo(protoB.BASETYPE);
            if (typeCompare != 0) return typeCompare;

            //价值
            var valueCompare = protoB._Itemvalue.CompareTo(protoA._Itemvalue);
            if (valueCompare != 0) return valueCompare;

            //Id
            var idCompare = string.Compare(protoA.GetItemId(), protoB.GetItemId(), StringComparison.Ordinal);
            if (idCompare != 0) return idCompare;

            //数量
            var countA = a.Item.count;
            var countB = b.Item.count;
            return countB.CompareTo(countA);
        }

        #endregion
    }
}
