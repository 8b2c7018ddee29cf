/*
 * Holds an ordered list of item slots and moves items in and out of them by item id, by slot
 * index, or by an item reference that is matched against a slot item's guid. Receiving by id first
 * plans where every unit goes with GetInsertIndexArray, then adds units one at a time with
 * averaged endurance, and rolls the whole list back if the item's slot limit would be exceeded.
 * Providing by id pulls units across matching slots and averages their endurance into one result.
 * Most mutators read a slot into a local, change it, write it back at its index, then set the
 * dirty flag. ChangeBegin and Recover snapshot and restore slot contents, and BeginQuery hands out
 * one reused BagQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;

namespace Undying.Inventory
{
    /// <summary>
    /// Unity serializes slotList, while Owner is excluded and has to be supplied again through Init
    /// after loading.
    /// </summary>
    [Serializable]
    public class Bag : ISlotContainer<ItemSlot>, ISlotContainer, IItemContainer, IItemProvider, IItemReceiver
    {
        public Bag()
        {
            // Gives bags built in code a usable list, so every member can index slotList without a
            // null check.
            slotList = new List<ItemSlot>();
        }


        /// <summary>
        /// Position in this list is a slot's identity: slot indexes, ItemSlotReference and the
        /// insertion plan all address slots by index.
        /// </summary>
        [SerializeField] private List<ItemSlot> slotList;
        [NonSerialized] public IBagOwner     Owner;
        public                 int        SlotCount => slotList.Count;

        /// <summary>
        /// Assigns the owner and removes every slot, leaving a bag with zero slots; AddSlot or
        /// SetBagSlotCount must run before items can be received. The dirty flag is not changed.
        /// </summary>
        public void Init(IBagOwner owner)
        {
            Owner = owner;
            slotList.Clear();
        }

        /// <summary>
        /// The new bag gets its own list holding the same slot entries in the same order; Owner,
        /// the dirty flag, the snapshot and the query cache are not carried over.
        /// </summary>
        public Bag CreateCopy()
        {
            var bag = new Bag
            {
                slotList = new List<ItemSlot>()
            };

            // deep copy
            foreach (var slot in slotList)
            {
                bag.slotList.Add(slot);
            }

            return bag;
        }

        /// <summary>
        /// Removes count units of itemId spread over any matching slots and returns them merged
        /// into one ItemInfo whose endurance is the per-unit average. Nothing is removed unless the
        /// whole amount is available.
        /// </summary>
        public bool TryProvideItem(string itemId, int count, out ItemInfo result)
        {
            result = ItemInfo.Null;
            var success = false;

            var provideItemArray = new List<ItemInfo>();
            var needFindSlotArray = FindAllSlot(itemId);
            // 检查是否可以提供足够数量的物品
            var canProvide = GetCanProvideCount(itemId);
            // The total across all matching slots is checked first, so the loop below never stops
            // partway with slots already drained.
            if (canProvide >= count)
            {
                foreach (var index in needFindSlotArray)
                {
                    // Counts units already taken, because each taken unit adds one entry to
                    // provideItemArray.
                    var stillNeed = count - provideItemArray.Count;
                    if (stillNeed <= 0)
                    {
                        break;
                    }

                    var slot = slotList[index];
                    var itemInfo = slot.Item;
                    // Takes either the whole slot or just the remainder; a slot brought to zero is
                    // replaced with ItemInfo.Null so it reads as empty.
                    var provideCount = Math.Min(slot.Count, stillNeed);
                    itemInfo.count -= provideCount;
                    slot.SetItem(itemInfo.count == 0 ? ItemInfo.Null : itemInfo);

                    // Each unit keeps the endurance of the slot it came from, which lets the final
                    // average weight every slot by how many units it gave.
                    for (var i = 0; i < provideCount; i++)
                    {
                        provideItemArray.Add(
                            ItemService.CreateItemInfo(itemId, 1, itemInfo.endurance)
                        );
                    }

                    slotList[index] = slot;
                }

                success = true;
            }

            // 返回
            if (success)
            {
                // Example: 3 units at endurance 80 from one slot and 1 at 40 from another give
                // (240 + 40) / 4 = 70.
                var endurance = provideItemArray.Sum(x => x.endurance) / provideItemArray.Count;
                result = ItemService.CreateItemInfo(itemId, provideItemArray.Count, endurance);
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetCanProvideCount(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return 0;
            }
            else
            {
                return GetItemTotalCount(itemId);
            }
        }

        /// <summary>
        /// Builds one reference per slot, empty slots included, each pointing at that slot item's
        /// serializable guid.
        /// </summary>
        public IEnumerable<ItemReference> GetAllItemReference()
        {
            ItemReference[] result = new ItemReference[slotList.Count];
            for (int i = 0; i < slotList.Count; i++)
            {
                result[i] = ItemReference.CreateItemReference(this, slotList[i].Item.serializableGuid);
            }

            return result;
        }

        /// <summary>
        /// Adds every unit of item or none of them. On success result holds one reference per
        /// changed slot; an ItemInfo.Null input succeeds at once with result left null.
        /// </summary>
        public bool TryReceiveItem(ItemInfo item, out ItemReference[] result)
        {
            result = null;

            if (item.Equals(ItemInfo.Null))
            {
                return true;
            }

            var changedSlots = new HashSet<int>();

            var database = SingletonData.ItemDatabase;
            // Without a prototype neither stack size nor slot limit can be read, so the item is
            // refused.
            if (item.GetPrototype() == null)
            {
                Debug.LogError("物品模板为空");
                return false;
            }


            // A missing guid is created here; because each empty slot is filled from a copy of
            // item, every empty slot this call fills carries this same guid.
            if (string.IsNullOrEmpty(item.serializableGuid))
            {
                var guid = Guid.NewGuid();
                item.serializableGuid = guid.ToString();
            }

            var success = false;

            var itemId = item.itemId;
            var count = item.count;
            var endurance = item.endurance;

            // The plan lists a slot index once per unit it will take, so a slot with room for two
            // units appears twice.
            var indexes = GetInsertIndexArray(itemId, count);
            // Copies the list of slot values so the rollback below can put back the state from
            // before the loop.
            var backup = new List<ItemSlot>(slotList);
            // A shorter plan means the bag lacks room for the full count, and the item is refused
            // without any change.
            if (indexes.Length == item.count)
            {
                foreach (var index in indexes)
                {
                    var slot = slotList[index];


                    if (slot.IsEmpty)
                    {
                        //空
                        var itemINfo = item;
                        // The first unit placed into an empty slot starts it at count 1; later
                        // plan entries for the same index then take the merge branch below.
                        itemINfo.count = 1; // 设置1，告诉多个Item要分开槽位
                        slot.SetItem(itemINfo);
                    }
                    else
                    {
                        //已有，合并
                        var newCount = slot.Count + 1;
                        // Running average of endurance. Example: a slot holding 2 at 50 receiving
                        // a unit at 80 becomes (2 * 50 + 80) / 3 = 60 with count 3.
                        var newEndurance = (slot.Count * slot.Endurance + endurance) / (slot.Count + 1f);

                        var itemINfo = slot.Item;

                        itemINfo.count = newCount;
                        itemINfo.SetEndurance(newEndurance);

                        slot.SetItem(itemINfo);
                    }


                    changedSlots.Add(index);
                    slotList[index] = slot;
                }

                // Counts the slots now holding this item id; a _Slot_Limit of zero or below means
                // no limit.
                var allCount = FindAllSlot(item.itemId).Count();
                if (item.GetPrototype()._Slot_Limit <= 0 || allCount <= item.GetPrototype()._Slot_Limit)
                {
                    // HashSet indexes give each changed slot one reference, even when that slot
                    // took several units.
                    result = changedSlots.Select(x => ItemReference.CreateItemReference(this, slotList[x].Item.serializableGuid))
                        .ToArray();

                    MarkDirty();
                    success = true;
                }
                else
                {
                    // Exceeding the slot limit undoes every unit placed above, and the call
                    // returns false with result still null.
                    slotList.Clear();
                    slotList.AddRange(backup);
                }
            }

            return success;
        }

        /// <summary>
        /// With int.MaxValue the plan collects every free unit of space, so its length is the
        /// number of units the bag can still take.
        /// </summary>
        public int GetCanReceiveCount(string itemId)
        {
            return GetInsertIndexArray(itemId, int.MaxValue).Length;
        }

        public int GetBagSlotCount() => slotList.Count;

        /// <summary>
        /// Counts slots whose IsLocked flag is false; temporary locks set through SetTempLock are
        /// not consulted here.
        /// </summary>
        public int GetBagNonLockedSlotCount()
        {
            int count = 0;
            for (int i = 0; i < this.slotList.Count; i++)
            {
                if (this.slotList[i].IsLocked == false)
                    count++;
            }
            return count;
        }

        public int GetBagNonEmptySlotCount()
        {
            int count = 0;
            for (int i = 0; i < this.slotList.Count; i++)
            {
                if (this.slotList[i].IsEmpty == false)
                    count++;
            }
            return count;
        }


        /// <summary>
        /// True when a plan for a single unit finds at least one place.
        /// </summary>
        public bool CheckCanRecevieItem(string itemId)
        {
            if (GetInsertIndexArray(itemId, 1).Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }


        /// <summary>
        /// Returns copies of the items in non-empty slots, in slot order.
        /// </summary>
        public ItemInfo[] GetAllItem()
        {
            return slotList.Where(x => !x.IsEmpty).Select(x => x.Item).ToArray();
        }

        /// <summary>
        /// Compares ItemId only, so each matching slot gives one reference whatever its count.
        /// </summary>
        public ItemReference[] GetAllItemWithItemId(string itemId)
        {
            var refList = new List<ItemReference>();
            for (int i = 0; i < this.slotList.Count; i++)
            {
                if (this.slotList[i].ItemId == itemId)
                {
                    refList.Add(ItemReference.CreateItemReference(this, slotList[i].Item.serializableGuid));
                }
            }
            return refList.ToArray();
        }

        /// <summary>
        /// The starting minimum of 1000 means only items with endurance below 1000 are candidates,
        /// and the strict comparison keeps the first slot on ties.
        /// </summary>
        public ItemReference GetOneItemReferenceWithLowestEndurance(string itemId)
        {
            var minIndex = -1;
            var minValue = 1000f;
            var containMin = false;
            for (var i = 0; i < slotList.Count; i++)
            {
                var item = slotList[i].Item;
                if (item.itemId == itemId && item.endurance < minValue)
                {
                    minIndex = i;
                    minValue = item.endurance;
                    containMin = true;
                }
            }

            if (!containMin)
            {
                return ItemReference.Null;
            }
            else
            {
                return ItemReference.CreateItemReference(this, slotList[minIndex].Item.serializableGuid);
            }
        }

        // 随便取出一个Id的物品
        public ItemReference GetOneItemByItemId(string itemId)
        {
            // Returns the first slot in index order whose ItemId matches.
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].ItemId == itemId)
                {
                    return ItemReference.CreateItemReference(this, slotList[i].Item.serializableGuid);
                }
            }

            return ItemReference.Null;
        }

        private BagQuery _queryCache;

        /// <summary>
        /// Every call returns the same BagQuery, reset and refilled with all slot indexes, so
        /// starting a new query discards the filters of any query still in use.
        /// </summary>
        public BagQuery BeginQuery()
        {
            if (_queryCache == null)
            {
                _queryCache = new BagQuery(this);
            }
            else
            {
                _queryCache.Clear();
            }

            _queryCache.Init();
            return _queryCache;
        }


        #region 简单接口

        /// <summary>
        /// Returns a new array of all slots, empty ones included, so later list changes do not show
        /// up in it.
        /// </summary>
        public IEnumerable<ItemSlot> GetBagSlots()
        {
            return slotList.ToArray();
        }

        /// <summary>
        /// Unlike GetBagSlots, only non-empty slots are written, and outList is cleared first so it
        /// can be reused between calls.
        /// </summary>
        public void GeBagSlotsNoAlloc(List<ItemSlot> outList)
        {
            outList.Clear();
            foreach (var itemSlot in slotList)
            {
                if (!itemSlot.IsEmpty)
                {
                    outList.Add(itemSlot);
                }
            }
        }


        /// <summary>
        /// Sums counts across all slots holding itemId, so an item split over several stacks still
        /// counts in full.
        /// </summary>
        public bool CheckItemEnough(string itemId, int count)
        {
            if (GetItemTotalCount(itemId) >= count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first slot whose item's serializable guid equals the reference guid, or -1
        /// when none matches.
        /// </summary>
        public int GetSlotIndexByItemReference(ItemReference itemRef)
        {
            var index = -1;
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].Item.serializableGuid == itemRef.Guid)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        // ItemReference versions. 
        /// <summary>
        /// Determines whether this item reference still exists in it's container.
        /// </summary>
        /// <returns><c>true</c> if this instance is available; otherwise, <c>false</c>.</returns>
        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            // Matches by serializable guid, the same test GetSlotIndexByItemReference uses.
            bool found = false;
            for (int i = 0; i < this.slotList.Count; i++)
            {
                if (this.slotList[i].Item.serializableGuid == itemRef.Guid)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        #endregion

        #region slot接口

        public ItemSlot GetSlot(int i)
        {
            return slotList[i];
        }

        /// <summary>
        /// A slot counts only if it is both available and empty, so locked empty slots are ignored.
        /// </summary>
        public bool HasEmptySlot()
        {
            for (int i = this.slotList.Count - 1; i >= 0; i--)
            {
                ItemSlot slot = this.slotList[i];
                if (slot.IsAvailable() && slot.IsEmpty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Temporarily locks or unlocks the specified item (does not change the flag IsLocked)
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="lockState"></param>
        public void SetTempLock(string guid, bool lockState)
        {
            // Only the first slot carrying the guid is changed.
            var findSlotIndex = -1;
            for (int i = 0; i < slotList.Count; i++)
            {
                var item = GetSlot(i).Item;
                if (item.serializableGuid == guid)
                {
                    findSlotIndex = i;
                    break;
                }
            }

            if (findSlotIndex != -1)
            {
                var slot = GetSlot(findSlotIndex);
                slot.SetTempLock(lockState);
                slotList[findSlotIndex] = slot;
            }
        }


        /// <summary>
        /// A bag with zero slots also counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (var item in slotList)
            {
                if (!item.IsEmpty)
                {
                    return false;
                }
            }

            return true;
        }


        #region 脏标记系统

        /// <summary>
        /// 脏标记，用于指示物品容器是否在上次保存后被修改过
        /// </summary>
        private bool _dirty;

        /// <summary>
        /// 获取脏标记的状态
        /// </summary>
        public bool IsDirty => _dirty;

        /// <summary>
        /// 清除脏标记，标记为"未修改"状态
        /// </summary>
        public void ClearDirtyFlag() { _dirty = false; }

        /// <summary>
        /// 标记容器已被修改，需要保存
        /// </summary>
        public void MarkDirty() { _dirty = true; }

        #endregion


        // NEW接口
        /// <summary>
        /// Tries to provide the item given item slot reference.
        /// </summary>
        /// <returns><c>true</c>, if item was provided, <c>false</c> otherwise.</returns>
        /// <param name="slotRef">Slot reference.</param>
        /// <param name="count">Count.</param>
        /// <param name="result">Result.</param>
        public bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count,
            out ItemInfo result)
        {
            result = ItemInfo.Null;
            // Only the index range of slotRef is checked; an index outside the list returns false
            // without logging.
            if (CheckSlotReferenceAvailable(slotRef))
            {
                var currentItem = GetSlot(slotRef.SlotIndex).Item;
                if (currentItem.Equals(ItemInfo.Null))
                {
                    Debug.LogError($"试图从一个空插槽提供物品,BagOwner:{Owner},SlotIndex:{slotRef.SlotIndex}");
                    return false;
                }


                // Example: a slot holding 5 asked for 2 keeps 3 under its own guid, and result is
                // a copy of its item with count 2.
                if (currentItem.count >= count)
                {
                    ChangeSlotItemCount(slotRef.SlotIndex, -count);

                    result = currentItem;
                    result.count = count;
                    // Gives the provided portion its own identity, distinct from the units left in
                    // the slot.
                    result.RefreshGuid();

                    MarkDirty();
                    return true;
                }
                else
                {
                    Debug.LogError($"插槽里物品数量不足,存在:{currentItem.count},要提供:{count}");
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        // NEW接口
        /// <summary>
        /// Tries to provide the item with the associated item instance reference.
        /// </summary>
        /// <returns><c>true</c>, if item was provided, <c>false</c> otherwise.</returns>
        /// <param name="itemRef">Item reference.</param>
        /// <param name="result">Result.</param>
        public bool TryProvideItem(ItemReference itemRef, out ItemInfo result)
        {
            result = ItemInfo.Null;
            bool provided = false;
            // Empties the whole matching slot and returns its item unchanged, guid and full count
            // included; only the first match is taken.
            for (int i = 0; i < this.slotList.Count; i++)
            {
                if (this.slotList[i].Item.serializableGuid == itemRef.Guid)
                {
                    provided = true;
                    result = slotList[i].Item;
                    var slot = slotList[i];
                    slot.SetItem(ItemInfo.Null);
                    slotList[i] = slot;

                    MarkDirty();
                    break;
                }
            }

            return provided;
        }


        /// <param name="item">Item info.</param>
        /// <param name="slotIndex">Slot index.</param>
        /// <param name="itemRef"></param>
        /// <returns><c>true</c>, if the item was received, <c>false</c> otherwise.</returns>
        public bool TryReceiveItemAt(ItemInfo item, int slotIndex, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;
            // slotIndex is not range-checked, so an index outside the list throws from the list
            // indexer.
            ItemInfo itemInSlot = this.slotList[slotIndex].Item;


            //1. 判断传入的格子是否是空的
            var isItemInSlotEmpty = itemInSlot.Equals(ItemInfo.Null);
            //2. 是否相同类型的物品
            if (!isItemInSlotEmpty)
            {
                if (itemInSlot.itemId != item.itemId)
                {
                    return false;
                }
            }

            //3. 是否超出堆叠上限
            var newCount = itemInSlot.count + item.count;
            // The limit is the prototype's stack count. Example: a stack size of 10 with 7 held
            // refuses an incoming 4 because 11 exceeds 10.
            if (newCount > item.GetPrototype().GetStackCount())
            {
                return false;
            }

            if (isItemInSlotEmpty)
            {
                var itemSlotTemp = this.slotList[slotIndex];
                itemSlotTemp.SetItem(item);
                this.slotList[slotIndex] = itemSlotTemp;
            }
            else
            {
                var oldCount = itemInSlot.count;
                // Weighted by count. Example: 3 at 90 merged with 1 at 50 gives (270 + 50) / 4 =
                // 80. The slot keeps its existing guid.
                var endurenceSum = (oldCount * itemInSlot.endurance + item.count * item.endurance);
                var newEndurance = endurenceSum / newCount;
                ItemSlot itemSlotTemp = this.slotList[slotIndex];
                itemInSlot.count = newCount;
                itemInSlot.endurance = newEndurance;
                itemSlotTemp.SetItem(itemInSlot);
                this.slotList[slotIndex] = itemSlotTemp;
            }

            // The reference points at the guid now stored in the slot: the incoming item's for an
            // empty slot, the existing item's after a merge.
            itemRef = ItemReference.CreateItemReference(this, slotList[slotIndex].Item.serializableGuid);
            MarkDirty();
            return true;
        }

        public int GetStackCount(string itemId)
        {
            // Scales the prototype stack count by difficulty and truncates: 10 * 1.5 gives 15, 5 *
            // 0.5 gives 2.
            return (int) (ItemService
                              .GetItemPrototypeByItemId(itemId)
                              .GetStackCount() * DifficultyService.GetStackCountScale());
        }

        #endregion

        #region 格子数量相关

        /// <summary>
        /// 计数 v.1
        /// 直接设置slot数
        /// </summary>
        /// <param name="value"></param>
        public void SetBagSlotCount(int value)
        {
            // Grows by appending empty slots one at a time and shrinks by removing from the end,
            // so items in removed slots are discarded.
            while (slotList.Count != value)
            {
                if (slotList.Count < value)
                {
                    AddSlot(1);
                }
                else if (slotList.Count > value)
                {
                    slotList.RemoveAt(slotList.Count - 1);
                }
            }

            MarkDirty();
        }

        public void SlotUnLock(int count)
        {
            // Unlocks locked slots in index order until count of them have been unlocked or the
            // list ends.
            for (int i = 0; i < slotList.Count; i++)
            {
                if (count <= 0)
                {
                    break;
                }

                var slot = slotList[i];
                if (slot.IsLocked)
                {
                    slot.SetLock(false);
                    slotList[i] = slot;
                    count--;
                }
            }

            MarkDirty();
        }

        /// <summary>
        /// Appends count slots created with ItemSlot's defaults.
        /// </summary>
        public void AddSlot(int count)
        {
            for (int i = 0; i < count; i++)
            {
                slotList.Add(new ItemSlot()
                {
                });
            }

            MarkDirty();
        }

        #region 小接口

        /// <summary>
        /// The reference is resolved to a slot index first. MarkDirty runs even when no slot
        /// matches.
        /// </summary>
        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
            var index = GetSlotIndexByItemReference(itemRef);
            if (index != -1)
            {
                SetSlotEndurance(index, endurance);
            }

            MarkDirty();
        }

        /// <summary>
        /// The delta is added to the current endurance and applied through ItemInfo.SetEndurance.
        /// </summary>
        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            var index = GetSlotIndexByItemReference(itemRef);
            if (index != -1)
            {
                ChangeSlotEndurance(index, enduranceDelta);
            }

            MarkDirty();
        }

        #endregion


        /// <summary>
        /// Adds the item slot.
        /// 添加空slot
        /// </summary>
        /// <param name="slot">Slot.</param>
        public void AddSlot(ItemSlot slot)
        {
            // Note that we do not set any inventory reference -- this slot won't be part of any inventory.
            slotList.Add(slot);
            MarkDirty();
        }

        public void RemoveAllSlots()
        {
            // Removes the slots themselves, unlike ClearAllSlot, which keeps them and empties
            // their items.
            slotList.Clear();
            MarkDirty();
        }


        #endregion

        #region 数据访问

        #region 修改物品数量和状态

        /// <summary>
        /// The count never drops below zero, and a slot reaching zero becomes empty. Example: 3
        /// with delta -5 ends at 0 and the slot is cleared.
        /// </summary>
        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            var index = GetSlotIndexByItemReference(itemRef);
            if (index != -1)
            {
                ChangeSlotItemCount(index, countDelta);
            }

            MarkDirty();
        }


        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            // Finds the slot by guid, then stores the timestamp on its item.
            var index = GetSlotIndexByItemReference(itemRef);
            if (index != -1)
            {
                SetSlotItemTimeStamp((uint) index, timeStamp);
            }

            MarkDirty();
        }

        #endregion

        #region 清除

        public void ClearAllSlot()
        {
            // Slot count and any other slot state stay as they are; only the items are replaced
            // with ItemInfo.Null.
            for (int i = 0; i < slotList.Count; i++)
            {
                var slot = slotList[i];
                slot.SetItem(ItemInfo.Null);
                slotList[i] = slot;
            }

            MarkDirty();
        }

        public void ClearSlot(ItemSlotReference slotReference)
        {
            // An index outside the list is ignored, yet the bag is still marked dirty.
            if (CheckSlotReferenceAvailable(slotReference))
            {
                var slot = slotList[slotReference.SlotIndex];
                slot.SetItem(ItemInfo.Null);
                slotList[slotReference.SlotIndex] = slot;
            }

            MarkDirty();
        }

        #endregion

        #region 设置

        public void SetSlot(ItemSlot slot, int index)
        {
            // Replaces the slot directly, with no range check and without marking the bag dirty.
            this.slotList[index] = slot;
        }

        public void SetSlotItem(ItemSlotReference slotReference, ItemInfo itemInfo)
        {
            // Returns without change or dirty mark when the index is outside the list.
            if (!CheckSlotReferenceAvailable(slotReference))
            {
                return;
            }

            var slot = slotList[slotReference.SlotIndex];
            slot.SetItem(itemInfo);
            slotList[slotReference.SlotIndex] = slot;
            MarkDirty();
        }

        #endregion

        #region 恢复快照

        public void ChangeBegin(List<ItemSlot> data)
        {
            // Fills a caller-owned list with the current slot values, to be handed back later to
            // Recover(data).
            if (data  != null)
            {
                data.Clear();
                data.AddRange(slotList);
            }
        }

        //恢复快照
        public void Recover(List<ItemSlot> data = null)
        {
            // Each restored slot is a new ItemSlot with only the item copied, so any other slot
            // state comes from ItemSlot's defaults. With no argument it reads _copy, filled by the
            // parameterless ChangeBegin; a plain Recover() call binds to the parameterless
            // overload instead of this one.
            if (data == null)
            {
                slotList.Clear();
                foreach (var slot in _copy)
                {
                    var addSlot = new ItemSlot();
                    addSlot.SetItem(slot.Item);
                    slotList.Add(addSlot);
                }
            }
            else
            {
                slotList.Clear();
                foreach (var slot in data)
                {
                    var addSlot = new ItemSlot();
                    addSlot.SetItem(slot.Item);
                    slotList.Add(addSlot);
                }
            }
        }

        #endregion

        #region 查询接口

        public ItemSlot[] GetAllSlots() => slotList.ToArray();

        /// <summary>
        /// References hold the bag and a slot index, so they follow the slot position rather than
        /// the item in it.
        /// </summary>
        public IEnumerable<ItemSlotReference> GetAllSlotReference()
        {
            var refs = new ItemSlotReference[slotList.Count];
            for (int i = 0; i < slotList.Count; i++)
            {
                refs[i] = new ItemSlotReference(this, i);
            }

            return refs;
        }

        /// <summary>
        /// Counts units of Eatable items, leaving out items ItemService classes as drinkable water,
        /// which GetWaterItemCount counts instead.
        /// </summary>
        public int GetFoodItemCount()
        {
            int tempcount = 0;
            foreach (var s in slotList)
            {
                if (!s.IsEmpty && s.GetItem().GetPrototype().CheckExtType(ExtType.Eatable) && !ItemService.isDrinkableWater(s.ItemId))
                {
                    tempcount += s.Count;
                }
            }
            return tempcount;
        }

        public int GetWaterItemCount()
        {
            int tempcount = 0;
            foreach (var s in slotList)
            {
                if (!s.IsEmpty && ItemService.isDrinkableWater(s.ItemId))
                {
                    tempcount += s.Count;
                }
            }
            return tempcount;
        }

        /// <summary>
        /// Only Medicine-type items whose id is one of the three listed ids are counted.
        /// </summary>
        public int GetMedItemCount()
        {
            int tempcount = 0;
            foreach (var s in slotList)
            {
                if (!s.IsEmpty && s.GetItem().GetPrototype().BASETYPE == BaseType.Medicine)
                {
                    if (s.ItemId == "Item_Medicine_Cheesecloth_T01" ||
                        s.ItemId == "Item_Medicine_External_T01" ||
                        s.ItemId == "Item_Medicine_Pill_T01")
                    {
                        tempcount += s.Count;
                    }
                }
            }

            return tempcount;
        }

        /// <summary>
        /// Sums endurance over weapons whose first ExtType is Weapon, excluding the one listed item
        /// id. Returns -1 when no slot matches, otherwise a sum that starts at 0.
        /// </summary>
        public float GetAnlingWeaponEndurence()
        {
            float endurence = -1;
            foreach (var s in slotList)
            {
                if (!s.IsEmpty && s.GetItem().GetPrototype().BASETYPE == BaseType.Weapon && s.GetItem().GetPrototype().ExtTypes.Length >= 1 &&
                    s.GetItem().GetPrototype().ExtTypes[0] == ExtType.Weapon &&
                    s.GetItemId() != "Item_Weapon_Range_Slingshot_T01")
                {
                    if (endurence == -1)
                    {
                        endurence = 0;
                    }

                    endurence += s.GetEndurance();
                }
            }

            return endurence;
        }

        /// <summary>
        /// Same -1 sentinel as above, but summing only slots holding the listed item id.
        /// </summary>
        public float GetCodyWeaponEndurence()
        {
            float endurence = -1;
            foreach (var s in slotList)
            {
                if (!s.IsEmpty && s.GetItemId() == "Item_Weapon_Range_Slingshot_T01")
                {
                    if (endurence == -1)
                    {
                        endurence = 0;
                    }

                    endurence += s.GetEndurance();
                }
            }

            return endurence;
        }

        #endregion

        #endregion

        #region Private

        #region slot数据操作

        /// <summary>
        /// Shared by ChangeItemCount and TryProvideItemAtSlot; clamps at zero and turns a zero
        /// count into an empty slot.
        /// </summary>
        private void ChangeSlotItemCount(int slotIndex, int countDelta)
        {
            var slot = slotList[slotIndex];
            var item = slot.Item;
            item.count += countDelta;
            item.count = Mathf.Max(item.count, 0);
            slot.SetItem(item.count == 0 ? ItemInfo.Null : item);
            slotList[slotIndex] = slot;
        }

        /// <summary>
        /// The index arrives as uint and is cast back to int for the list indexer.
        /// </summary>
        private void SetSlotItemTimeStamp(uint slotIndex, uint timeStamp)
        {
            var slot = slotList[(int) slotIndex];
            var item = slot.Item;
            item.timeStamp = (uint) Mathf.Max(0, timeStamp);
            slot.SetItem(item);
            slotList[(int) slotIndex] = slot;
        }

        #endregion

        public ItemInfo GetItemInfo(ItemReference itemRef) => GetItemInfoByGuid(itemRef.Guid);

        /// <summary>
        /// Compares the item's Guid value, whereas the reference-based lookups compare the
        /// serializable guid string.
        /// </summary>
        public ItemReference GetItemReference(Guid guid)
        {
            foreach (var slot in slotList)
            {
                if (slot.GetItem().Guid == guid)
                {
                    return ItemReference.CreateItemReference(this, guid);
                }
            }

            return ItemReference.Null;
        }

        /// <summary>
        /// Every slot whose item guid text equals the reference guid gets the new id, since the
        /// loop does not stop at the first match. The bag is not marked dirty.
        /// </summary>
        public void SetItemId(ItemReference itemRef, string itemId)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                var slot = slotList[i];
                var refInfo = slot.GetItem();
                if (refInfo.Guid.ToString() == itemRef.Guid)
                {
                    refInfo.itemId = itemId;
                    slot.SetItem(refInfo);
                }

                slotList[i] = slot;
            }
        }

        /// <summary>
        /// Returns the first item with this serializable guid, or ItemInfo.Null.
        /// </summary>
        private ItemInfo GetItemInfoByGuid(string guid)
        {
            var result = ItemInfo.Null;
            foreach (var slot in slotList)
            {
                var slotItem = slot.Item;
                if (slotItem.serializableGuid != guid)
                {
                    continue;
                }

                result = slotItem;
                break;
            }

            return result;
        }

        /// <summary>
        /// 查找背包中的插入位置
        /// 如果是堆叠物，则查找已堆叠，但该堆叠内物品数量未达上限的栈
        /// 如果非堆叠物或前述的栈不存在，则查找下一个空栈
        /// </summary>
        private int[] GetInsertIndexArray(string itemId, int needCount)
        {
            // An unknown item id yields an empty plan, which callers read as no room.
            var prototype = ItemService.GetItemPrototypeByItemId(itemId);
            if (prototype == null)
            {
                return new int[0];
            }
            else
            {
                var result = new List<int>();

                // 找已堆叠物
                for (var index = 0; index < this.SlotCount; index++)
                {
                    // First pass: slots already holding this id, each offering its free space as
                    // reported by InventoryService.
                    var s = slotList[index];

                    if (!s.IsAvailable())
                        continue;

                    if (s.GetItemId() != itemId)
                        continue;

                    // 可用空间
                    var freeSpace = InventoryService.GetSlotFreeSpace(s, itemId);

                    // Each unit of free space adds the slot index once, and the plan is returned
                    // as soon as it reaches needCount.
                    for (var i = 0; i < freeSpace; i++)
                    {
                        if (result.Count >= needCount)
                        {
                            return result.ToArray();
                        }

                        result.Add(index);
                    }
                }

                // 找空格子
                for (var index = 0; index < this.SlotCount; index++)
                {
                    var s = slotList[index];

                    if (!s.IsAvailable())
                        continue;

                    // Second pass: every available empty slot offers a full stack, at least 1 even
                    // when the stack count is 0 or below. Example: stack size 5, slot 0 holding
                    // the item with 2 free, slot 1 empty: needCount 4 gives [0, 0, 1, 1], and
                    // needCount 10 gives [0, 0, 1, 1, 1, 1, 1].
                    var stackCount = Mathf.Max(1, prototype.GetStackCount());
                    if (s.IsEmpty)
                    {
                        for (var i = 0; i < stackCount; i++)
                        {
                            if (result.Count >= needCount)
                            {
                                return result.ToArray();
                            }

                            result.Add(index);
                        }
                    }
                }

                return result.ToArray();
            }
        }


        private IEnumerable<int> FindAllSlot(string itemId)
        {
            // Indexes are unique, so the set's size equals the number of slots whose ItemId
            // matches.
            var indexes = new HashSet<int>();
            for (int i = 0; i < this.slotList.Count; i++)
            {
                if (this.slotList[i].ItemId == itemId)
                {
                    indexes.Add(i);
                }
            }

            return indexes;
        }


        /// <summary>
        /// Only non-empty slots contribute their counts.
        /// </summary>
        private int GetItemTotalCount(string itemId = "")
        {
            int tempcount = 0;
            foreach (var s in slotList)
            {
                if (!s.IsEmpty && s.ItemId == itemId)
                {
                    tempcount += s.Count;
                }
            }

            return tempcount;
        }

        /// <summary>
        /// Returns the first non-empty slot's item for this id; other stacks of the same id are not
        /// merged in.
        /// </summary>
        public ItemInfo GetItemInfo(string itemId)
        {
            foreach (var s in slotList)
            {
                if (!s.IsEmpty && s.ItemId == itemId)
                {
                    return s.Item;
                }
            }

            return ItemInfo.Null;
        }

        /// <summary>
        /// Only the index range is tested.
        /// </summary>
        private bool CheckSlotReferenceAvailable(ItemSlotReference slotRef)
        {
            return slotRef.SlotIndex >= 0 && slotRef.SlotIndex < slotList.Count;
        }

        #region 槽数据修改

        private void SetSlotEndurance(int slotIndex, float endurance)
        {
            var slot = slotList[slotIndex];
            var item = slotList[slotIndex].Item;
            item.endurance = endurance;
            // Clamps into 0 to 100, so 130 is stored as 100 and -5 as 0.
            item.endurance = Mathf.Clamp(endurance, 0, 100);
            slot.SetItem(item);
            slotList[slotIndex] = slot;
        }

        private void ChangeSlotEndurance(int slotIndex, float enduranceDelta)
        {
            var slot = slotList[slotIndex];
            var item = slot.Item;

            item.SetEndurance(item.endurance + enduranceDelta);

            slot.SetItem(item);
            slotList[slotIndex] = slot;
        }

        #endregion

        #endregion


        /// <summary>
        /// 批量计算增量变化_UpdateEndurance
        /// </summary>
        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
            // Only Eatable items are handed to FreshnessService with the timestamp and global
            // rate; other slots are written back unchanged, and the bag is not marked dirty.
            for (int i = 0; i < slotList.Count; i++)
            {
                var slot = slotList[i];

                if (!slot.IsEmpty)
                {
                    if (slot.Item.GetPrototype().CheckExtType(ExtType.Eatable))
                    {
                        //食物会腐败
                        slot.SetItem(FreshnessService.UpdateFoodDecay(slot.Item, timeStamp, globalRate));
                    }
                }

                slotList[i] = slot;
            }
        }

        public int GetSlotCount() => slotList.Count;

        #region 快照

        /// <summary>
        /// Null until the parameterless ChangeBegin runs, so the snapshot restores need ChangeBegin
        /// first.
        /// </summary>
        private List<ItemSlot> _copy;

        public void ChangeBegin()
        {
            // Each snapshot slot is a new ItemSlot holding only the item, so only items are
            // captured.
            this._copy = new List<ItemSlot>();
            foreach (var slot in slotList)
            {
                var addSlot = new ItemSlot();
                addSlot.SetItem(slot.Item);
                _copy.Add(addSlot);
            }
        }

        #endregion

        #region  静态创建

        /// <summary>
        /// The bag it returns holds a single empty slot and has no owner.
        /// </summary>
        public static class BagFactory
        {
            public static Bag CreateBag(int anlingSlotCount, int codySlotCount)
            {
                var bag = new Bag
                {
                    slotList =
                    {
                        new ItemSlot { },
                    }
                };
                return bag;
            }
        }

        #endregion

        public ItemSlot GetSlotStrongType(int index) => slotList[index];

        /// <summary>
        /// Explicit implementation that serves ISlotContainer callers from the same list.
        /// </summary>
        IItemSlot ISlotContainer.GetSlot(int index) => GetSlotStrongType(index);


        /// <summary>
        /// Restores from _copy like Recover(null), rebuilding the list with new slots that carry
        /// only the saved items.
        /// </summary>
        public void Recover()
        {
            slotList.Clear();
            foreach (var slot in _copy)
            {
                var addSlot = new ItemSlot();
                addSlot.SetItem(slot.Item);
                slotList.Add(addSlot);
            }
        }
    }
}
