/*
 * Keeps a bag as an ordered list of slots and acts as item provider, item receiver, upgradable
 * object and interaction target for the main player. Additions first build an insert plan with
 * GetInsertIndexArray: one slot index per unit of room, partial stacks of the same item first,
 * then empty slots. Removals take units from the slots that hold an item id or a stack guid. Stack
 * size comes from GetStackCount, which mixes the item prototype, the world difficulty, this bag's
 * level and a character service, so upgrades change capacity. Most content changes end in
 * MarkDirty, which flags the next frame and raises a dirty event. ChangeBegin and Recover snapshot
 * and restore the slot list. The nested InventoryQuery narrows slot indexes in chained filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.World;
using Undying.Service;
using Undying.Interaction;
using Undying.GameCharacter;
using UnityEngine;

namespace Undying.Inventory
{
    
    /// <summary>
    /// Slots are rewritten by the read, modify, store-back pattern throughout (copy slotList[i],
    /// change it, assign it back), so any new code that edits a slot should do the same.
    /// </summary>
    [Serializable]
    public class CommonInventory : ISlotContainer<InventoryItemSlot>, ISlotContainer, IItemContainer, IItemProvider, IItemReceiver, IUpgradable, IInteractTarget
    {
        /// <summary>
        /// Slot order is the bag layout: ItemSlotReference, the query index record and the six-slot
        /// sort boundary all address slots by position in this list.
        /// </summary>
        [SerializeField] private List<InventoryItemSlot> slotList;
        /// <summary>
        /// Level 1 or more adds slots through the inventory service, and level 2 or more raises
        /// stack sizes in GetStackCount.
        /// </summary>
        [SerializeField] private int level;

        

        /// <summary>
        /// One query object per bag, reset by every BeginQuery call.
        /// </summary>
        private InventoryQuery _queryCache;
        /// <summary>
        /// Frame number on which IsDirty reads true; MarkDirty sets it and ClearDirtyFlag resets it
        /// to 0.
        /// </summary>
        private int _dirtyFrameCount;

        #region IUpgradable

        /// <summary>
        /// Resolved on every read, so the upgrade entity and the anchor below follow whichever
        /// character is the main player at that moment.
        /// </summary>
        public GameObject Entity => CharacterService.GetMainPlayer().Entity;
        private Vector3 upgradePos;
        
        public Transform Anchor => CharacterService.GetMainPlayer().GetTransform();
        
        
        //升级标题文本
        public string UpgradeWindowTitleTerm => string.Empty;
        
        //修复多语言
        public string FixInteractId => "InteractData_Upgrade_Plat_StorageBox";
        
        //升级多语言
        public string UpgradeInteractId => "InteractData_Upgrade_Plat_StorageBox";
        
        /// <summary>
        /// Reads the serialized level directly; the same value backs the Level getter.
        /// </summary>
        public int GetCurrentLevel()
        {
            return level;
        }
        
        /// <summary>
        /// Fixed cap of 3; Upgrade itself does not compare against it, so callers are expected to
        /// check before upgrading.
        /// </summary>
        public int GetMaxLevel()
        {
            return 3;
        }

        /// <summary>
        /// Only the step that reaches level 1 refreshes the slot count; reaching level 2 instead
        /// changes stack sizes through the level check in GetStackCount.
        /// </summary>
        public void Upgrade()
        {
            level += 1;
            if (level == 1)
            {
                InventoryService.RefreshInventorySlotCount();
            }
        }

        
        //是否能降级
        public bool CanDowngrade => false;
        
        /// <summary>
        /// Stops at level 1, so a bag is never downgraded back to 0 here, and every step that does
        /// happen refreshes the slot count. CanDowngrade being false does not block direct calls.
        /// </summary>
        public void Downgrade()
        {
            if (level > 1)
            {
                level -= 1;
                InventoryService.RefreshInventorySlotCount();
            }
        }

        public ItemMaterial[] GetDowngradeMaterials()
        {
            return Array.Empty<ItemMaterial>();
        }

        public string ActorName => "%背包%";
        public bool GetUpgradeInteractNameTermByInteractId => true;
        public string UpgradeInteractNameTerm => string.Empty;
        /// <summary>
        /// The title and body pair comes from the service, keyed by the current level.
        /// </summary>
        public (string, string) GetUpgradeInfoText()
        {
            return InventoryService.GetUpgradeInventoryString(GetCurrentLevel());
        }

        /// <summary>
        /// Each service entry becomes one material, with consumeCount carried into count.
        /// </summary>
        public ItemMaterial[] GetUpgradeMaterials()
        {
            return InventoryService.GetUpgradeConsumeMats().Select(x => new ItemMaterial()
            {
                itemId = x.itemId,
                count = x.consumeCount
            }).ToArray();
        }

        /// <summary>
        /// Start and stop use the same key and event path, so a stop call drops the instance that
        /// an earlier start created. progress is passed only when starting.
        /// </summary>
        public void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0)
        {
            if (play)
            {
                SoundService.PlaySFXInstance("Inventory", "event:/SFXV2/CharPlayerInteract/BackPackUpgrade",pos, progress);
                
            }
            else
            {
                 SoundService.DropSFXInstance("Inventory", "event:/SFXV2/CharPlayerInteract/BackPackUpgrade");
            }
           
        }
        #endregion

        #region IInteractTarget

        /// <summary>
        /// The bag is always reachable as an interaction target, within 10 units and at priority 0.
        /// </summary>
        public bool Available => true;

        public float InteractDistance => 10;

        public int Priority => 0;

       

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        /// <summary>
        /// The tip is shown at the main player's position, which matches the anchor used for
        /// upgrades.
        /// </summary>
        public Vector3 GetOperationTipPosition()
        {
            return CharacterService.GetMainPlayer().GetTransform().position;
        }

       

        /// <summary>
        /// No conversion is offered: target is always null and the result always false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public string GetInteractionDescription()
        {
            // Uses the shared cancel term, not a bag-specific one.
            return InteractService.GetInteractDescriptionTerm("InteractData_Common_Cancel");
        }

        #endregion

        #region Getter

        /// <summary>
        /// Counts every slot, locked or not; GetBagNonLockedSlotCount counts usable ones.
        /// </summary>
        public int SlotCount => slotList.Count;
        
        public int Level => level;

        #endregion

        #region ConstructorAndFactory

        /// <summary>
        /// A new bag starts with no slots and level 0; InventoryFactory or SetSlotCount gives it
        /// slots.
        /// </summary>
        public CommonInventory()
        {
            slotList = new List<InventoryItemSlot>();
        }

        //深拷贝,但可能内部的东西(社区长物体)会有默认数量/角色id
        public CommonInventory CreateCopy()
        {
            // The new bag gets a fresh list holding the same slot values in the same order. level
            // and World are not carried over, so the copy behaves as level 0 for stack sizes.
            var newInventory = new CommonInventory();
            newInventory.slotList = new List<InventoryItemSlot>();
            foreach (var slot in slotList)
            {
                newInventory.slotList.Add(slot);
            }
            return newInventory;
        }

        #endregion
        #region IItemProvider

        /// <summary>
        /// All or nothing by total: the capacity check runs first, and only if enough units exist
        /// are slots drained. Units are taken slot by slot until count is met, and the result is
        /// one merged ItemInfo whose endurance is the mean of the units taken.
        /// </summary>
        public bool TryProvideItem(string itemId, int count, out ItemInfo result)
        {
            result = ItemInfo.Null;
            var canProviderResult = false;
            var provideItemList = new List<ItemInfo>();
            // Indexes of every slot whose item id matches; the loop below drains them in the order
            // the set yields them.
            var hasFindSlot = FindAllSlot(itemId);
            //可以消费到count大小的时候,执行
            if (GetCanProvideCount(itemId) >= count)
            {
                //从索引非空格子中消耗物品
                foreach (var slot in hasFindSlot)
                {
                    // Units still to take, since provideItemList grows by one entry per unit
                    // taken.
                    var remind = count - provideItemList.Count;
                    if (remind <= 0)
                    {
                        break;
                    }

                    var item = slotList[slot];
                    var itemInfo = item.Item;
                    //实际消耗数量
                    var consumeCount = Math.Min(item.Count, remind);

                    itemInfo.count -= consumeCount;
                    item.SetItem(itemInfo.count == 0 ? ItemInfo.Null : itemInfo);
                    //产生提供的物品info列表
                    for (var i = 0; i < consumeCount; i++)
                    {
                        // Every unit records the endurance of the stack it came from, so the
                        // average below weights each stack by how many units it gave.
                        provideItemList.Add(ItemService.CreateItemInfo(itemId, 1,itemInfo.endurance,0));
                    }

                    slotList[slot] = item;
                }

                canProviderResult = true;
            }

            if (canProviderResult)
            {
                // Example: 2 units from a stack at 40 and 1 unit from a stack at 100 give (40 + 40
                // + 100) / 3 = 60 as the endurance of the result.
                var enduranceAverageRate = (provideItemList.Sum(x => x.endurance)) / provideItemList.Count;
                result = ItemService.CreateItemInfo(itemId, provideItemList.Count, enduranceAverageRate, 0);
                MarkDirty();
                EventService.Trigger(EventService.Bag_Change);
                return true;
            }

            return false;
        }



        /// <summary>
        /// Cheat mode reports 999 whatever the id; a null or empty id reports 0; otherwise every
        /// unit of the id is counted, whatever its endurance.
        /// </summary>
        public int GetCanProvideCount(string itemId)
        {

            if (GameSetting.CheatMode)
            {
                return 999;
            }

            if (string.IsNullOrEmpty(itemId))
            {
                return 0;
            }

            return GetItemTotalCount(itemId);
        }

        /// <summary>
        /// Same rules, except that with considerEndurance the stacks of endurance-tracked items at
        /// 0 endurance are left out of the count.
        /// </summary>
        public int GetCanProvideCount(string itemId, bool considerEndurance)
        {
            if (GameSetting.CheatMode)
            {
                return 999;
            }

            if (string.IsNullOrEmpty(itemId))
            {
                return 0;
            }

            return GetItemTotalCount(itemId, considerEndurance);
        }

        /// <summary>
        /// Lazy: slots are read when the caller enumerates, not when this is called. Each reference
        /// is built from the stack's serializableGuid.
        /// </summary>
        public IEnumerable<ItemReference> GetAllItemReference()
        {
            for (var i = 0; i < slotList.Count; i++)
            {
                if(!slotList[i].IsEmpty())
                    yield return ItemReference.CreateItemReference(this, slotList[i].Item.serializableGuid);
            }
        }

        /// <summary>
        /// Reuses the caller's list: it is cleared first, then filled with every non-empty stack in
        /// slot order.
        /// </summary>
        public void GetAllItemsNoAlloc(List<ItemInfo> list)
        {
           list.Clear();
           foreach (var itemInfo in slotList)
           {
               if(!itemInfo.IsEmpty())
                   list.Add(itemInfo.Item);
           }
        }
        #endregion

        #region IItemReceiver

        
        //接收一堆物品(进入容器)
        public bool TryReceiveItemDirectly(ItemInfo item, out ItemReference[] result)
        {
            // A null item is accepted as a success with a null result, so callers must allow
            // result to be null on true.
            result = null;

            // ItemInfo.Null short-circuits before any capacity check, so receiving nothing never
            // fails.
            if (item.Equals(ItemInfo.Null))
            {
                return true;
            }
            // Gives the item a stack guid if it has none. Only the whole-item placement further
            // down keeps this guid; unit-by-unit placement builds new ItemInfos instead.
            if(string.IsNullOrEmpty(item.serializableGuid))
                item.serializableGuid = Guid.NewGuid().ToString();

            //如果剩余空格数量不足,那么报错
            if (GetCanReceiveCount(item.itemId) < item.count)
            {
                result = null;
                return false;
            }

            var itemReferences = new List<ItemReference>();
                        // 物品的堆叠上限
            var perStackCount = GetStackCount(item.itemId);

            // 如果物品数量额超过了一个堆叠上限，则将物品分堆放置
            if (item.count > perStackCount)
            {
                var stackItems = ItemService.SplitItem(item, perStackCount);

                for (var i = 0; i < stackItems.Count; i++)
                {
                    var stackItem = stackItems[i];
                    // References from every piece that is placed are collected into one result.
                    if (TryReceiveItemDirectly(stackItem, out var resultItemRef))
                    {
                        itemReferences.AddRange(resultItemRef);
                    }
                }

                result = itemReferences.ToArray();
                return true;
            }
            
            // 将重量肢解出来，然后调用具体方法即可
            var itemId = item.itemId;
            var count = item.count;
            // Only the merge into an existing stack uses this; a new slot takes item.endurance too.
            var endurance = item.endurance;
            // One index per unit to place, so its length equals count once the capacity check has
            // passed.
            var insertIndexArray = GetInsertIndexArray(itemId, count);
            if (insertIndexArray.Length < item.count)
            {
                return false;
            }

            // Stackable items are placed one unit per planned index: an empty slot gets a new
            // one-unit stack, and later indexes for the same slot merge into it.
            if (GetStackCount(itemId) > 1)
            {

                foreach (var insertIndex in insertIndexArray)
                {
                    var slot = slotList[insertIndex];

                    if (slot.IsEmpty())
                    {
                        var receiveItemInfo = ItemService.CreateItemInfo(item.itemId, 1,item.endurance,0);
                        slot.SetItem(receiveItemInfo);
                    }
                    else
                    {
                        var newCount = slot.Count + 1;
                        // Running weighted average of endurance. Example: a stack of 3 at 60
                        // taking a unit at 100 becomes (3 * 60 + 100) / 4 = 70; a second unit into
                        // the same slot gives (4 * 70 + 100) / 5 = 76.
                        var newEndurance = (slot.Count * slot.GetEndurance() + endurance) / (slot.Count + 1f);
                        var itemInfo = slot.Item;
                        itemInfo.count = newCount;
                        itemInfo.SetEndurance(newEndurance);
                        slot.SetItem(itemInfo);
                    }
                    
                    slotList[insertIndex] = slot;
                    // One reference per unit placed, so a slot that took three units appears three
                    // times in the result.
                    itemReferences.Add(ItemReference.CreateItemReference(this,slotList[insertIndex].Item.Guid));
                }
            }
            else
            {
                // Items with a stack size of 1 go in whole at the first planned slot, keeping the
                // guid set above.
                var insertIndex = insertIndexArray[0];
                var slot = slotList[insertIndex];
                slot.SetItem(item);
                slotList[insertIndex] = slot;
                itemReferences.Add(ItemReference.CreateItemReference(this, slotList[insertIndex].Item.Guid));
            }


            result = itemReferences.ToArray();

            
            return true;
        }

        /// <summary>
        /// Discovery, the receive popup, Bag_Change and the dirty flag all happen only after the
        /// direct receive has succeeded. TryReceiveItemDirectly on its own raises none of them.
        /// </summary>
        public bool TryReceiveItem(ItemInfo item, out ItemReference[] result)
        {
            if (!TryReceiveItemDirectly(item, out result))
            {
                return false;
            }

            InventoryService.TryDiscoverNewItem(item.itemId);
            InventoryService.ShowReceiveItem(item.itemId, item.count);
            
            EventService.Trigger(EventService.Bag_Change);
            MarkDirty();
            
            return true;
        }

        //检查指定物品id还能放下多少个
        public int GetCanReceiveCount(string itemId)
        {
            // With int.MaxValue as the need, the plan lists every unit of room, so its length is
            // the receivable count.
            return GetInsertIndexArray(itemId, int.MaxValue).Length;
        }

        #endregion

        #region 查询

        public int GetBagSlotCount()
        {
            return slotList.Count;
        }

        /// <summary>
        /// Counts the slots that are not permanently locked; temp locks are not considered here.
        /// </summary>
        public int GetBagNonLockedSlotCount()
        {
            var count = 0;
            for (var i = 0; i < slotList.Count; i++)
            {
                if (!slotList[i].IsLocked)
                {
                    count++;
                }
            }
            return count;
        }
        
        /// <summary>
        /// Counts occupied slots, whatever their lock state.
        /// </summary>
        public int GetBagNonEmptySlotCount()
        {
            var count = 0;
            for (var i = 0; i < slotList.Count; i++)
            {
                if (!slotList[i].IsEmpty())
                {
                    count++;
                }
            }
            return count;
        }

        //检查一个物品是否还能加进背包
        public bool CheckCanRecevieItem(string itemId)
        {
            // True when at least one unit of this item has room, either on a matching partial
            // stack or in an empty available slot.
            return GetInsertIndexArray(itemId, 1).Length != 0;
        }


        //所有物品
        public ItemInfo[] GetAllItem()
        {
            // A new array of the occupied stacks, so later changes to the bag do not alter it.
            return slotList.Where(x => !x.IsEmpty()).Select(x => x.Item).ToArray();
        }

        /// <summary>
        /// One reference per matching slot, built from each stack's serializableGuid.
        /// </summary>
        public ItemReference[] GetAllItemWithItemId(string itemId)
        {
            var result = new List<ItemReference>();
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].GetItemId()== itemId)
                {
                    result.Add(ItemReference.CreateItemReference(this, slotList[i].Item.serializableGuid));
                }
            }       
            return result.ToArray();
        }

        /// <summary>
        /// The first slot with the strictly lowest endurance wins, so ties go to the lower index.
        /// </summary>
        public ItemReference GetOneItemReferenceWithLowestEndurance(string itemId)
        {
            var targetIndex = -1;
            // Starting threshold: a stack at 1000 endurance or more is never picked, and if none
            // is lower the result is ItemReference.Null.
            var minEndurance = 1000f;
            var found = false;
            for (int i = 0; i < slotList.Count; i++)
            {
                var slotItemInfo = slotList[i].Item;
                if (slotItemInfo.itemId == itemId  && slotItemInfo.endurance < minEndurance)
                {
                    targetIndex = i;
                    minEndurance = slotItemInfo.endurance;
                    found = true;
                }
            }

            if (!found)
            {
                return ItemReference.Null;
            }

            return ItemReference.CreateItemReference(this, slotList[targetIndex].Item.serializableGuid);
        }

        
        //返回容器里首个所选类别物品引用
        public ItemReference GetOneItemByItemId(string itemId)
        {

            // Returns the reference for the first matching slot in index order, or
            // ItemReference.Null.
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].GetItemId() == itemId)
                {
                    return ItemReference.CreateItemReference(this, slotList[i].Item.serializableGuid);
                }
            }
            return ItemReference.Null;
        }

        #endregion

        #region UI

        /// <summary>
        /// Each call resets and returns the same cached object, so a query still being built is
        /// overwritten when BeginQuery is called again. Callers should finish with EndQuery before
        /// starting another.
        /// </summary>
        public InventoryQuery BeginQuery()
        {
            if (_queryCache == null)
            {
                _queryCache = new InventoryQuery(this);
            }
            else
            {
                _queryCache.Clear();
            }

            // Init refills the index record with every slot position, so every query starts from
            // the full bag.
            _queryCache.Init();

            return _queryCache;
        }

        public IEnumerable<InventoryItemSlot> GetInventorySlots()
        {

            // A copy of the slots is returned, so callers can enumerate it while the bag changes.
            return slotList.ToArray();
        }

        /// <summary>
        /// Only occupied slots are added to the caller's list, which is cleared first.
        /// </summary>
        public void GeBagSlotsNoAlloc(List<InventoryItemSlot> outList)
        {
            outList.Clear();
            
            foreach (var slot in slotList)
            {
                if(!slot.IsEmpty())
                    outList.Add(slot);
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Unlike GetCanProvideCount this ignores cheat mode and always counts the real units.
        /// </summary>
        public bool CheckItemEnough(string itemId, int count)
        {
            return GetItemTotalCount(itemId) >= count;
        }

        /// <summary>
        /// -1 when no slot's serializableGuid matches the reference's guid; otherwise the first
        /// match.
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

        /// <summary>
        /// Every slot whose guid string matches gets its own copy of the property list made by
        /// ToList, so later changes to the caller's list do not reach the item. Each slot is stored
        /// back whether or not it matched, and no dirty mark is made.
        /// </summary>
        public void SetMutableProperties(ItemReference itemRef, List<PropertyData> properties)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                var slot = slotList[i];
                var item = slot.GetItem();
                if (item.Guid.ToString() == itemRef.Guid)
                {
                    item.mutableProperties = properties.ToList(); 
                    slot.SetItem(item);
                }
                slotList[i] = slot;
            }
        }

        public void SetMutablePropertyValue(ItemReference itemRef,string propertyKey ,Property value)
        {

            // An invalid reference returns before marking dirty; a valid reference that matches no
            // slot still marks the bag dirty.
            if (!itemRef.IsValid())
            {
                return;
            }
            var slotIndex = GetSlotIndexByItemReference(itemRef);
            if (slotIndex != -1)
            {
                var slot = slotList[slotIndex];
                var itemInfo = slot.GetItem();
                itemInfo.SetMutablePropertyValue(propertyKey,value);
                slot.SetItem(itemInfo);
                slotList[slotIndex] = slot;
            }
            MarkDirty();
        }

        /// <summary>
        /// True once any slot's serializableGuid equals the reference's guid.
        /// </summary>
        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            var result = false;
            for (var i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].Item.serializableGuid == itemRef.Guid)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// No bounds check: an out-of-range index throws from the list.
        /// </summary>
        public InventoryItemSlot GetSlot(int i)
        {
            return slotList[i];
        }

        /// <summary>
        /// Scans from the last slot down, and only slots that are both available and empty count.
        /// </summary>
        public bool HasEmptySlot()
        {
            for (var i = slotList.Count - 1; i >= 0; i--)
            {
                var slot = slotList[i];
                
                if (slot.IsAvailable() && slot.IsEmpty())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the first slot whose stack guid matches is changed; an unknown guid is ignored
        /// without a dirty mark.
        /// </summary>
        public void SetTempLock( string guid,bool lockState)
        {
            var index = -1;
            for (int i = 0; i < slotList.Count; i++)
            {
                if (GetSlot(i).Item.serializableGuid == guid)
                {
                    index = i;
                    break;
                }
            }

            if (index != -1) 
            {
                var slot = slotList[index];
                slot.SetTempLock(lockState);
                slotList[index] = slot;
            }

        }
        
        /// <summary>
        /// A bag with no slots counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (var inventoryItemSlot in slotList)
            {
                if (!inventoryItemSlot.IsEmpty())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Example: MarkDirty on frame 100 stores 101, so IsDirty is false for the rest of frame
        /// 100, true during frame 101, and false from frame 102 on unless it is marked again.
        /// </summary>
        public bool IsDirty => Time.frameCount == _dirtyFrameCount;
        
        /// <summary>
        /// Not serialized, so it must be set again after loading. GetStackCount reads
        /// GameWorldBase.Instance, not this field.
        /// </summary>
        [NonSerialized] private GameWorldBase _world;
        public GameWorldBase World
        {
            get => _world ;
            set => _world = value;
        }
        public void ClearDirtyFlag()
        {
            _dirtyFrameCount = 0;
        }

        /// <summary>
        /// Every call moves the dirty frame to the next frame and raises Bag_Dirty. Bag_Change is
        /// raised separately by the callers that need it.
        /// </summary>
        public void MarkDirty()
        {
            _dirtyFrameCount = Time.frameCount + 1;
            EventService.Trigger("Bag_Dirty");
        }

        /// <summary>
        /// Adds up whole stack counts for every slot whose item the item service reports as
        /// drinkable water.
        /// </summary>
        public int GetWaterItemCount()
        {
            var count = 0;
            foreach (var slot in slotList)
            {
                if (slot.IsEmpty())
                    continue;
                if (ItemService.isDrinkableWater(slot.GetItemId()))
                {
                    count += slot.Count;
                }
            }

            return count;
        }

        /// <summary>
        /// -1 means no slot holds that slingshot; otherwise the endurance of every matching stack
        /// is added up, starting from 0.
        /// </summary>
        public float GetCodyWeaponEndurence()
        {
            float minEndurence = -1;

            foreach (var slot in slotList)
            {
                if (slot.IsEmpty())
                    continue;
                if (slot.GetItemId() == "Item_Weapon_Range_Slingshot_T01")
                {
                    if (minEndurence == -1)
                    {
                        minEndurence = 0;
                    }
                    
                    minEndurence += slot.GetEndurance();
                }
            }
            
            return minEndurence;
        }

        /// <summary>
        /// Looks the stack up by the reference's guid, returning ItemInfo.Null when no slot
        /// matches.
        /// </summary>
        public ItemInfo GetItemInfo( ItemReference itemRef)
        {
            return GetItemInfoByGuid(itemRef.Guid);
        }

        /// <summary>
        /// Matches on the item's Guid rather than serializableGuid and gives back a fresh reference
        /// to this bag.
        /// </summary>
        public ItemReference GetItemReference(Guid guid)
        {
            foreach (var inventorySlot in slotList)
            {
                if (inventorySlot.GetItem().Guid == guid)
                {
                    return ItemReference.CreateItemReference(this,guid);
                }
            }

            return ItemReference.Null;
        }

        /// <summary>
        /// Every slot whose guid string matches has its item id replaced in place; count, endurance
        /// and guid stay the same, and no dirty mark is made.
        /// </summary>
        public void SetItemId( ItemReference itemRef, string itemId)
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                var slot = slotList[i];
                var item = slot.GetItem();
                if (item.Guid.ToString() == itemRef.Guid)
                {
                    item.itemId = itemId; 
                    slot.SetItem(item);
                }
                slotList[i] = slot;
            }
        }
        
        /// <summary>
        /// Returns Null for an index outside the list or for an empty slot, so callers can probe
        /// positions freely.
        /// </summary>
        public ItemReference GetItemReference(int index)
        {
            if (index >= slotList.Count||index<0)
            {
                return ItemReference.Null;
            }

            var slot = slotList[index];
            if (slot.IsEmpty())
            {
                return ItemReference.Null;
            }
            
            return ItemReference.CreateItemReference(this, slot.item.Guid);
        }

        /// <summary>
        /// First occupied slot with this id, in index order.
        /// </summary>
        public ItemInfo GetItemInfo(string itemId)
        {
            foreach (var slot in slotList)
            {
                if (!slot.IsEmpty()&& slot.GetItemId() == itemId)
                {
                    return slot.Item;
                }
            }

            return ItemInfo.Null;
        }

        #endregion

        #region Item

        /// <summary>
        /// Only food stacks are updated. The freshness service returns the next state of each stack
        /// at timeStamp, scaled by globalRate.
        /// </summary>
        public void UpdateEndurance(uint timeStamp,float globalRate)
        {
            for (var i = 0; i < slotList.Count; i++)
            {
                var slot = slotList[i];
                if (!slot.IsEmpty() &&CheckIsFood( slot.GetItemId()))
                {
                    var itemInfo = slot.Item;
                    //食物刷新函数,这个函数会把过期食物清掉
                    var nextItemInfo = FreshnessService.UpdateFoodDecay(slot.Item, timeStamp,globalRate);
                    // A changed item id means the freshness service turned the stack into a
                    // different item. The old stack is taken out whole, then the new item is
                    // placed in the same slot, so the slot keeps its position.
                    if (itemInfo.itemId != nextItemInfo.itemId)
                    {
                        //过期了
                        TryProvideItemAtSlot(new ItemSlotReference(this,i),itemInfo.count,out var _);
                        // The slot was emptied just before, so this succeeds unless the new item's
                        // count exceeds its stack size.
                        TryReceiveItemAt(nextItemInfo,i,out var _);
                    }
                    else
                    {
                        slot.SetItem(nextItemInfo);
                        slotList[i] = slot;
                    }
                }
            }
        }

        /// <summary>
        /// The prototype lookup is dereferenced directly, so the id must have a prototype.
        /// </summary>
        private bool CheckIsFood(string itemId)
        {
            return ItemService.GetItemPrototypeByItemId(itemId).CheckExtType(ExtType.EXTTYPE_FOOD);
        }

        /// <summary>
        /// Reads the item and writes it back unchanged.
        /// </summary>
        public void UpdateEndurance(ref IItemSlot slot)
        {
            var itemInfo = slot.GetItem();
            slot.SetItem(itemInfo);
        }

        public int GetSlotCount()
        {
            return slotList.Count;
        }

        /// <summary>
        /// Takes a shallow snapshot of the slot list for the parameterless Recover; ChangeBegin
        /// must run before that Recover, since a null _copy makes the List constructor throw.
        /// </summary>
        public void ChangeBegin()
        {
            _copy = new List<InventoryItemSlot>(slotList);
        }

        public InventoryItemSlot GetSlotStrongType(int index)
        {
            return slotList[index];
        }

        //从引用对应的槽位提供count作为info返回,可能导致在这个格子存入,从这个格子取出
        public bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count, out ItemInfo result)
        {
            //提供info用于创建发起转移容器的引用
            result = ItemInfo.Null;

            // Only the index is checked, not lock or availability, so a locked slot can still
            // provide.
            if (CheckSlotReferenceAvailable(slotRef))
            {
                var itemInfo = GetSlot(slotRef.SlotIndex).Item;


                if (itemInfo.Equals(ItemInfo.Null))
                {
                    Debug.LogErrorFormat("试图从一个空插槽提供物品,CommonInventory,SlotIndex:{0}",slotRef.Count);
                    return false;
                }
                
                
                // Partial take: the slot drops by count (emptied at zero), and the result is a
                // copy of the stack with that count and a refreshed guid, so the taken part no
                // longer shares a guid with what remains.
                if (itemInfo.count >= count)
                {
                    ChangeSlotItemCount(slotRef.SlotIndex, -count);
                    result = itemInfo;
                    result.count = count;
                    result.RefreshGuid();
                    MarkDirty();
                    EventService.Trigger(EventService.Bag_Change);
                    return true;
                }
                else
                {
                    // Asking for more than the slot holds changes nothing and returns false.
                    Debug.LogError($"插槽里物品数量不足,存在:{itemInfo.count},要提供:{count}");
                    return false;
                }

                
            }
            else
            {
                
                return false;
            }
                
        }

        /// <summary>
        /// Empties the first slot whose stack guid matches. Result is that slot's item, taken whole
        /// with its original guid.
        /// </summary>
        public bool TryProvideItem(ItemReference itemRef, out ItemInfo result)
        {
            result = ItemInfo.Null;
            var find = false;
            for (var i = 0; i < slotList.Count; i++)
            {
                // Matches on serializableGuid and takes the whole stack; no partial count is
                // possible here.
                if (slotList[i].Item.serializableGuid == itemRef.Guid)
                {
                    find = true;
                    result = slotList[i].Item;
                    
                    //这边没有调用索引的方法
                    var slot = slotList[i];
                    slot.SetItem(ItemInfo.Null);
                    slotList[i] = slot;
                    MarkDirty();
                    EventService.Trigger(EventService.Bag_Change);
                    break;
                }
            }

            return find;
        }

        //试图向指定容器存储物品
        public bool TryReceiveItemAt(ItemInfo item, int slotIndex, out ItemReference itemRef)
        {
            // Places item into one given slot: it fails when the slot holds a different item or
            // when the combined count would exceed the stack size; on success it merges into the
            // slot or fills it.
            itemRef = ItemReference.Null;

            var sourceItem = slotList[slotIndex].Item;
            var sourceIsEmpty = sourceItem.Equals(ItemInfo.Null);
            // No lock or availability check is made here, only the item id.
            if (!sourceIsEmpty&&sourceItem.itemId != item.itemId)
            {
                return false;
            }
            
            
            var newCount = sourceItem.count + item.count;
            var stackCount = GetStackCount(item.itemId);
            //物品总数已经超过了限制
            if (newCount > stackCount)
            {
                return false;
            }
            //空格,直接放进去
            if (sourceIsEmpty)
            {
                var slot = slotList[slotIndex];
                slot.SetItem(item);
                slotList[slotIndex] = slot;
            }
            //已有物品格,叠加过去
            else
            {
                // Count-weighted endurance. Example: 2 at 50 plus 3 at 100 gives (2 * 50 + 3 *
                // 100) / 5 = 80.
                var mergeEndurance = (sourceItem.count * sourceItem.endurance + item.count * item.endurance) / (newCount);
                var slot = slotList[slotIndex];
                sourceItem.count = newCount;
                sourceItem.endurance = mergeEndurance;
                slot.SetItem(sourceItem);
                slotList[slotIndex] = slot;
            }

            // The reference uses the slot's own guid, which after a merge is the existing stack's
            // guid, not the incoming one.
            itemRef = ItemReference.CreateItemReference(this, slotList[slotIndex].Item.serializableGuid);
            MarkDirty();
            InventoryService.TryDiscoverNewItem(item.itemId);
            return true;
        }

        /// <summary>
        /// Grows by appending default slots or shrinks by removing from the end, one slot per pass
        /// until the count matches. Items in removed slots are discarded.
        /// </summary>
        public void SetSlotCount(int value)
        {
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

        //把背包锁住的格子解锁count个
        public void SlotUnLock(int count)
        {

            // Unlocks up to count locked slots in index order and leaves the rest locked. count at
            // zero or below unlocks nothing but still marks dirty and refreshes.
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
            InventoryService.RefreshInventorySlotCount();
        }

        /// <summary>
        /// New slots are default InventoryItemSlot values appended at the end.
        /// </summary>
        public void AddSlot(int count)
        {
            for (int i = 0; i < count; i++)
            {
                slotList.Add(new InventoryItemSlot());
            }
            MarkDirty();
        }

        /// <summary>
        /// The value is clamped to 0..100 by SetSlotEndurance. The bag is marked dirty even when
        /// the reference matches no slot.
        /// </summary>
        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
            var slotIndex = GetSlotIndexByItemReference(itemRef);
            if (slotIndex != -1)
            {
                SetSlotEndurance(slotIndex, endurance);
            }
            MarkDirty();
        }

        /// <summary>
        /// Applies the delta, which also checks the flashlight low-endurance warnings. The
        /// zero-endurance event is raised when the reference reports zero endurance after the
        /// change.
        /// </summary>
        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            var slotIndex = GetSlotIndexByItemReference(itemRef);
            if (slotIndex != -1)
            {
                ChangeSlotEndurance(slotIndex, enduranceDelta);
            }

            if (itemRef.Endurance == 0)
            {
                EventService.TriggerInventoryItemEnduranceTurnZeroEvent(itemRef);
            }
            MarkDirty();
        }

        public void AddSlot(InventoryItemSlot slot)
        {
            slotList.Add(slot);
            MarkDirty();
        }

        public void RemoveAllSlots()
        {
            slotList.Clear();
            MarkDirty();
        }

        /// <summary>
        /// A positive delta takes that many units out through TryProvideItemAtSlot, which does
        /// nothing if the slot holds fewer. A zero or negative delta is added to the count
        /// directly, so -2 lowers it by two, clamped at zero, and the slot is emptied at zero.
        /// </summary>
        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            var slotIndex = GetSlotIndexByItemReference(itemRef);
            if (slotIndex != -1)
            {
                if (countDelta > 0)
                {
                    TryProvideItemAtSlot(new ItemSlotReference(this, slotIndex),countDelta,out var _);
                }
                else
                {
                    ChangeSlotItemCount(slotIndex, countDelta);
                }
            }

            MarkDirty();
        }

        /// <summary>
        /// Writes the timestamp on the first matching stack; the dirty mark happens even if nothing
        /// matched.
        /// </summary>
        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            var slotIndex = GetSlotIndexByItemReference(itemRef);
            if (slotIndex != -1)
            {
                SetSlotItemTimeStamp((uint)slotIndex, timeStamp);
            }
            MarkDirty();
        }

        /// <summary>
        /// Replaces every slot, locked or unavailable ones included, with InventoryItemSlot.Null;
        /// ClearAllItem below spares unavailable slots.
        /// </summary>
        public void ClearAllSlot()
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                slotList[i] = InventoryItemSlot.Null;
            }
            MarkDirty();
        }

        public void ClearSlot(ItemSlotReference slotReference)
        {
            
            // An out-of-range index is ignored, but the bag is still marked dirty.
            if (CheckSlotReferenceAvailable(slotReference))
            {
                var slot = slotList[slotReference.SlotIndex];
                slot.SetItem(ItemInfo.Null);
                slotList[slotReference.SlotIndex] = slot;
            }

            MarkDirty();
        }

        /// <summary>
        /// Writes the slot directly, with no bounds check and no dirty mark; callers must mark
        /// dirty themselves if the UI should refresh.
        /// </summary>
        public void SetSlot(InventoryItemSlot slot, int index)
        {
            slotList[index] = slot;
        }

        /// <summary>
        /// Replaces only the item, so the slot's lock state stays where it is. SortStorage relies
        /// on this to keep locks tied to positions.
        /// </summary>
        public void SetSlotItem(ItemSlotReference slotReference, ItemInfo itemInfo)
        {
            if (CheckSlotReferenceAvailable(slotReference))
            {
                var inventoryItemSlot = slotList[slotReference.SlotIndex];
                inventoryItemSlot.SetItem(itemInfo);
                slotList[slotReference.SlotIndex] = inventoryItemSlot;
                MarkDirty();
            }

        }

        /// <summary>
        /// Snapshot into a caller-owned list instead of _copy; a null list is silently skipped.
        /// </summary>
        public void ChangeBegin(List<InventoryItemSlot> data)
        {
            data?.Clear();
            data?.AddRange(slotList);
        }

        /// <summary>
        /// Restores from the given list, or from _copy when data is null; either way slotList
        /// becomes a new list, so later edits to the source do not reach the bag. No dirty mark is
        /// made.
        /// </summary>
        public void Recover(List<InventoryItemSlot> data)
        {
            if (data == null)
            {
                slotList = new List<InventoryItemSlot>(_copy);
                return;
            }
            slotList = new List<InventoryItemSlot>(data);
        }

        public InventoryItemSlot[] GetAllSlots()
        {
            return slotList.ToArray();
        }

        /// <summary>
        /// One reference per position, empty and locked slots included.
        /// </summary>
        public IEnumerable<ItemSlotReference> GetAllSlotReference()
        {
            var queryResult = new ItemSlotReference[slotList.Count];
            for (int i = 0; i < slotList.Count; i++)
            {
                queryResult[i] = new ItemSlotReference(this, i);
            }

            return queryResult;
        }

        #endregion

        /// <summary>
        /// Snapshot filled by ChangeBegin() and read by both Recover overloads.
        /// </summary>
        private List<InventoryItemSlot> _copy;

        #region Main

        /// <summary>
        /// Only occupied slots that are available are reset; unavailable slots keep their items.
        /// </summary>
        public void ClearAllItem()
        {
            for (int i = 0; i < slotList.Count; i++)
            {
                if (!slotList[i].IsEmpty())
                {
                    if (slotList[i].IsAvailable())
                    {
                        slotList[i] = InventoryItemSlot.Null;
                    }
                }
            }

            MarkDirty();
        }

        /// <summary>
        /// Same as Recover(null): restores from the ChangeBegin snapshot without marking dirty.
        /// </summary>
        public void Recover()
        {
            slotList = new List<InventoryItemSlot>(_copy);
        }

        public bool isUpgrading;

        /// <summary>
        /// Merges partial stacks first, then reorders everything after the first six slots: stacks
        /// equipped by ANLING or CODY go first, the others after, each group ordered by
        /// CompareItem. Items and temp locks are rewritten position by position.
        /// </summary>
        public void SortStorage()
        {
            PileItem();

            var flowerList = new List<InventoryItemSlot>();
            var otherList = new List<InventoryItemSlot>();

            //这个index之前的东西会被锁,忽略掉
            var startIndex = Mathf.Clamp(slotList.Count, 0, 6);
            // startIndex is the smaller of 6 and the slot count, so the first six slots are never
            // moved, and a bag of six or fewer slots is not reordered at all.
            for (var i = startIndex; i < slotList.Count; i++)
            {
                var slot = slotList[i];
                // Every slot from startIndex lands in exactly one of the two lists, so together
                // they hold exactly slotList.Count - startIndex slots and the write-back below
                // fills every position.
                var equipState = InventoryService.GetCharacterEquippedWithThisItem(new ItemSlotReference(this, i).GetItemReference());
                if (equipState == MemberType.ANLING || equipState == MemberType.CODY)
                {
                    otherList.Add(slot);
                }
                else
                {
                    flowerList.Add(slot);
                }
            }

            otherList.Sort(CompareItem);
            flowerList.Sort(CompareItem);

            // Example: with startIndex 6 and two equipped stacks, positions 6 and 7 get
            // otherList[0] and otherList[1], and position 8 gets flowerList[8 - 2 - 6], which is
            // flowerList[0].
            for (var i = startIndex; i < slotList.Count; i++)
            {
                if (i < otherList.Count + startIndex)
                {
                    //否则回写原索引
                    var sortedSlot = otherList[i - startIndex];
                    // SetSlotItem moves only the item, and the next lines carry the temp lock
                    // across; the permanent lock stays with the position.
                    SetSlotItem(new ItemSlotReference(this, i), sortedSlot.Item);
                    var slot = slotList[i];
                    slot.SetTempLock(sortedSlot.IsTempLocked);
                    slotList[i] = slot;

                }
                else
                {
                    var slotInfo = flowerList[i - otherList.Count - startIndex];

                    SetSlotItem(new ItemSlotReference(this, i), slotInfo.Item);
                    var oriSlot = slotList[i];
                    oriSlot.SetTempLock(slotInfo.IsTempLocked);
                    
                    slotList[i] = oriSlot;


                }

            }
            MarkDirty();
        }

        /// <summary>
        /// Merges same-item stacks after the first six slots. newSlot is the same list as slotList,
        /// so writes made through SetSlotItem are seen by later passes. Each slot with free space
        /// takes from at most one later, non-full, available stack per call.
        /// </summary>
        private void PileItem()
        {
            var newSlot = slotList; 
            //这个index之前的东西会被锁,忽略掉
            var startIndex = Mathf.Clamp(slotList.Count, 0, 6);

            // A slot is a target only when it has free space and is available.
            for (var i = startIndex; i < newSlot.Count; i++)
            {
                var slot=  newSlot[i];

                //空的物品，略过
                if (slot.IsEmpty())
                {
                    continue;
                }

                //如果此插槽能放、就继续
                if (GetSlotFreeSpace(slot, slot.GetItemId()) != 0 && slot.IsAvailable())
                {
                    //从index下一个开始判定是否可以叠放
                    for (var j = i + 1; j < newSlot.Count; j++)
                    {
                        // Re-read the target on every pass so its current count is used.
                        slot =  newSlot[i];
                        var otherSlot = newSlot[j];
                        if (otherSlot.IsEmpty())
                        {
                            continue;
                        }

                        //如果可以放、可叠放
                        if (otherSlot.Item.itemId == slot.Item.itemId && GetSlotFreeSpace(otherSlot, otherSlot.GetItemId()) != 0 && otherSlot.IsAvailable())
                        {
                            // newCount is the room left in slot i and oldCount the units in slot
                            // j.
                            var newCount = GetSlotFreeSpace(slot, slot.GetItemId());
                            var oldCount = otherSlot.GetCount();

                            //如果能放、放下
                            if (newCount >= oldCount)
                            {
                                //结果物品
                                var itemInfo = slot.GetItem();
                                // Example: a stack size of 10, slot i at 4 and slot j at 5 leaves
                                // 6 free, so i becomes 9 and j is emptied.
                                itemInfo.count += oldCount;
                                SetSlotItem(new ItemSlotReference(this, i), itemInfo);
                                //清空源物品
                                SetSlotItem(new ItemSlotReference(this, j), ItemInfo.Null);
                                break;//处理完毕(源物品为空了)
                            }
                            //如果不能放,那么放那么多然后跳出循环
                            else
                            {
                                //i处加满
                                var itemInfo = slot.GetItem();
                                // Example: a stack size of 10, slot i at 7 and slot j at 5 leaves
                                // 3 free, so i is filled to 10 and j keeps 2.
                                itemInfo.count += newCount;
                                SetSlotItem(new ItemSlotReference(this, i), itemInfo);

                                //j处扣除
                                var otherItemInfo = otherSlot.GetItem();
                                otherItemInfo.count -= newCount;
                                SetSlotItem(new ItemSlotReference(this, j), otherItemInfo);
                                break;//处理完毕(i处满了)
                            }
                        }
                        //此时因为循环结束(要么是格子满了,要么是空了),自动处理下一个物品
                    }
                }
            }
        }

        //整理排序使用的比较函数
        //非空物品在前,然后是空物品
        //先按照类别，再按价值，后按照Key的字母排序，最后比数量
        private int CompareItem(InventoryItemSlot a, InventoryItemSlot b)
        {
            // On every non-equal result the two compared slots swap their temp-lock flags if those
            // flags differ.
            void ChangeLock()
            {
                if (a.IsTempLocked != b.IsTempLocked)
                {
                    var isSourceLock = a.IsTempLocked;
                    a.SetTempLock( b.IsTempLocked);
                    b.SetTempLock(isSourceLock);
                }
            }

            //锁定物品置为首位 
            if (!a.IsLocked && b.IsLocked)
            {
                // Unlocked slots order before locked ones.
                ChangeLock();
                return -1;
            }
            
            if (a.IsLocked && !b.IsLocked)
            {
                ChangeLock();
                return 1;
            }

            //非空物品置为首位
            if (a.IsEmpty() && !b.IsEmpty())
            {
                // Occupied slots order before empty ones; two empty slots compare equal without a
                // temp-lock swap.
                ChangeLock();
                return 1;
            }

            if (!a.IsEmpty() && b.IsEmpty())
            {
                ChangeLock();
                return -1;
            }

            //两个都是空物品,相等
            if (a.IsEmpty() && b.IsEmpty())
            {
                return 0;
            }

            // Prototypes are dereferenced directly, so every stored id must have one.
            var dataA = ItemService.GetItemPrototypeByItemId(a.GetItemId());
            var dataB = ItemService.GetItemPrototypeByItemId(b.GetItemId());

            var type1 = (int)dataA.BASETYPE;
            var type2 = (int)dataB.BASETYPE;

            //比较插槽物品类别
            var typeResult = type1.CompareTo(type2);
            if (typeResult != 0)
            {
                ChangeLock();
                return typeResult;
            }

            var value1 = dataA._Itemvalue;
            var value2 = dataB._Itemvalue;
            // The operands are reversed, so higher item value sorts first.
            var valueResult = value2.CompareTo(value1);
            if (valueResult != 0)
            {
                ChangeLock();
                return valueResult;
            }
            
            var key1 = dataA.GetItemId();
            var key2 = dataB.GetItemId();

            //按照类别相同
            //比较Key的前后关系
            var keyResult = String.Compare(key1, key2, StringComparison.Ordinal);
            // Ordinal id comparison decides ties of type and value; for the same id the larger
            // stack comes first.
            if (keyResult == 0)
            {
                var countA = a.Item.count;
                var countB = b.Item.count;
                //比较数量
                var countResult = countB.CompareTo(countA);
                if (countResult != 0)
                {
                    ChangeLock();
                }
                return countResult;
            }

            ChangeLock();
            return keyResult;

        }

        /// <summary>
        /// Adds the delta and floors the count at zero; a stack that reaches zero becomes
        /// ItemInfo.Null, so no zero-count stacks stay in the bag.
        /// </summary>
        private void ChangeSlotItemCount(int slotIndex, int countDelta)
        {
            var slot = slotList[slotIndex];
            var itemInfo = slot.Item;
            itemInfo.count += countDelta;
            itemInfo.count = Mathf.Clamp(itemInfo.count, 0, itemInfo.count);
            slot.SetItem(itemInfo.count == 0 ? ItemInfo.Null : itemInfo);
            slotList[slotIndex] = slot;
            MarkDirty();
        }

        /// <summary>
        /// Rewrites the stack's timestamp in place without marking dirty; the public caller marks
        /// dirty.
        /// </summary>
        private void SetSlotItemTimeStamp(uint slotIndex, uint timeStamp)
        {
            var slot = slotList[(int)slotIndex];
            var itemInfo = slot.Item;
            itemInfo.timeStamp = System.Math.Max(0, timeStamp);
            slot.SetItem(itemInfo);
            slotList[(int)slotIndex] = slot;
        }

        /// <summary>
        /// First slot whose serializableGuid equals guid, else ItemInfo.Null.
        /// </summary>
        private ItemInfo GetItemInfoByGuid(string guid)
        {
            var result = ItemInfo.Null;
            foreach (var slot in slotList)
            {
                var item = slot.Item;
                if (item.serializableGuid == guid)
                {
                    result = item;
                    break;
                }
            }

            return result;
        }

        //获取可以合适提供给背包的一个列表
        private int[] GetInsertIndexArray(string itemId,int needCount)
        {
            // An id with no prototype yields an empty plan, which every caller reads as no room.
            var itemPrototype = ItemService.GetItemPrototypeByItemId(itemId);
            if (itemPrototype == null)
            {
                return Array.Empty<int>();
            }
            var insertIndexArray = new List<int>();
            //先找可以先堆叠的格子
            for (var i = 0; i < SlotCount; i++)
            {
                // Partial stacks of the same item are filled first; unavailable slots are skipped
                // in both passes.
                var slot = slotList[i];
                if (!slot.IsAvailable())
                    continue;

                if (slot.GetItemId() != itemId)
                {
                    continue;
                }


                // One index per free unit. Example: stack size 5, slot 0 holding 3, slot 2 empty
                // and a need of 4 gives [0, 0, 2, 2].
                var emptySlotSpace = GetSlotFreeSpace(slot, itemId);
                for (var j = 0; j < emptySlotSpace; j++)
                {
                    if (insertIndexArray.Count >= needCount)
                    {
                        return insertIndexArray.ToArray();
                    }
                    insertIndexArray.Add(i);
                }
            }
            //接着找空的格子
            for (var i = 0; i < SlotCount; i++)
            {
                // Empty available slots then take up to a full stack each, until the need is met.
                var slot = slotList[i];
                if (!slot.IsAvailable())
                    continue;
                var space = GetStackCount(itemId);
                if (slot.IsEmpty())
                {
                    for (var j = 0; j < space; j++)
                    {
                        if (insertIndexArray.Count >= needCount)
                        {
                            return insertIndexArray.ToArray();
                        }
                        insertIndexArray.Add(i);
                    }
                }
            }

            return insertIndexArray.ToArray();
        }

        /// <summary>
        /// Indexes of slots whose item id equals itemId, collected into a set so each index appears
        /// once.
        /// </summary>
        private IEnumerable<int> FindAllSlot(string itemId)
        {
            var result = new HashSet<int >();

            for (var i = 0; i < slotList.Count; i++)
            {
                
                if (slotList[i].GetItemId() == itemId)
                {
                    result.Add(i);
                }

            }

            return result;
        }

        /// <summary>
        /// Example: with an endurance-tracked item, stacks of 3 at 0 endurance and 2 at 40 count 2
        /// when considerEndurence is set and 5 otherwise.
        /// </summary>
        private int GetItemTotalCount(string itemId ="",bool considerEndurence = false)
        {
            var count = 0;
            foreach (var slot in slotList)
            {
                if (slot.IsEmpty())
                    continue;
                if (slot.GetItemId() == itemId)
                {
                    var considerWithEndurance = ItemService.GetItemPrototypeByItemId(itemId).CheckWithEndurance();
                    if (considerEndurence && considerWithEndurance)
                    {
                        count += slot.GetEndurance() > 0 ? slot.Count : 0;
                    }
                    else
                    {
                        count += slot.Count;
                    }
                    
                }
            }
            return count;
        }

        


        /// <summary>
        /// Checks only that the index lies within the list.
        /// </summary>
        private bool CheckSlotReferenceAvailable(ItemSlotReference slotRef)
        {
            return slotRef.SlotIndex >= 0 && slotRef.SlotIndex < slotList.Count;
        }

        /// <summary>
        /// The stored endurance is clamped to 0..100.
        /// </summary>
        private void SetSlotEndurance(int slotIndex, float endurance)
        {
            var slot = slotList[slotIndex];
            var itemInfo = slotList[slotIndex].Item;
            itemInfo.endurance = endurance;
            itemInfo.endurance = Mathf.Clamp(endurance, 0, 100);
            slot.SetItem(itemInfo);
            slotList[slotIndex] = slot;
        }
        
        /// <summary>
        /// After the change, a warning is raised for each member whose equipped flashlight is this
        /// slot's stack and whose endurance is 5 or below.
        /// </summary>
        private void ChangeSlotEndurance(int slotIndex, float enduranceDelta)
        {
            var slot = slotList[slotIndex];
            var itemInfo = slot.Item;
            itemInfo.SetEndurance(itemInfo.endurance + enduranceDelta);
            slot.SetItem(itemInfo);
            slotList[slotIndex] = slot;


            //电量低提示
            if (AnlingService.GetEquipmentItemReference(EquipmentSlotType.FLASHLIGHT) ==
                GetItemReference(slotIndex) && slot.GetEndurance()<= 5)
            {
                EventService.TriggerLowEnduranceEvent(MemberType.ANLING);
            }

            
            if (CodyService.GetEquipmentItemReference(EquipmentSlotType.FLASHLIGHT) ==
                GetItemReference(slotIndex) && slot.GetEndurance() <= 5)
            {
                EventService.TriggerLowEnduranceEvent(MemberType.CODY);
            }
            
        }

        #region newItem Insert

        /// <summary>
        /// The untyped slot container interface is served by the same strong-typed lookup.
        /// </summary>
        IItemSlot ISlotContainer.GetSlot(int index)
        {
            return GetSlotStrongType(index);
        }

        //获取物品最大可堆叠大小
        public int GetStackCount(string itemId)
        {
            // Always uses the global world instance for the difficulty setting.
            return GetStackCount(GameWorldBase.Instance, itemId);
        }

        /// <summary>
        /// Example: a base of 20 with a difficulty scale of 0.5 gives 10; at level 2 with a 0.25
        /// bonus it adds (int)(20 * 0.25) = 5, making 15, and the character service may still
        /// change it. The bonus is taken from the base size, not the scaled one.
        /// </summary>
        private int GetStackCount(GameWorldBase world,string itemId)
        {
            var itemPrototype = ItemService.GetItemPrototypeByItemId(itemId);
            var stackCount = itemPrototype.GetStackCount();
            // A stack size of 1 is returned unchanged, so single items never stack, whatever the
            // difficulty or level.
            if (stackCount == 1)
            {
                return stackCount;
            }
           
            var worldStackCount = (int)(stackCount * DifficultyService.GetStackCountScale((DifficultyType)world.WorldSetting.stackCountLevel));
            if (level >=2)
            {
                var increaseStackCount = (int)(stackCount *
                                               InventoryService.GetIncreaseStackCountPercent());
                worldStackCount += increaseStackCount;
            }

            worldStackCount =CodyService.ModifyStackCount(world,itemId, worldStackCount);
            return worldStackCount;
        }

        /// <summary>
        /// An empty slot offers a full stack; otherwise the remaining room, which is 0 for a full
        /// stack.
        /// </summary>
        private int GetSlotFreeSpace(IItemSlot slot, string itemId)
        {
            if (slot.IsEmpty())
            {
                return GetStackCount(itemId);
            }

            return GetStackCount(itemId) - slot.GetCount();
        }

        /// <summary>
        /// Static predicate: true only for an occupied slot holding that knife id with endurance
        /// above zero.
        /// </summary>
        public static bool CheckSlotIsKnife(InventoryItemSlot x)
        {
            if (!x.IsEmpty()&& x.GetEndurance()>0 && x.GetItemId()== "Item_Weapon_Melee_Knife_T01")
            {
                return true;
            }

            return false;

        }

        #endregion


        #region 全部接收

        /// <summary>
        /// Receives one unit at a time through TryReceiveItem, so discovery, the popup and the
        /// events run for every unit. It stops at the first unit that does not fit.
        /// </summary>
        public void ReceiveItemAsMuchAsPossible(ItemInfo item, out ItemInfo restItem)
        {
            //表示每种格子就放一个至多
            var subItem = item;
            subItem.count = 1;
            // Every unit goes in with its own new guid, so no two slots share one guid.
            var successCount = 0;
            for (int i = 0; i < item.count; i++)
            {
                subItem.serializableGuid = new SerializableGuid(Guid.NewGuid());
                if (!TryReceiveItem(subItem, out _))
                {
                    break;
                }
                successCount++;
            }

            // If nothing fit, the rest is the caller's item unchanged and no Bag_Change is raised
            // here.
            if (successCount == 0)
            {
                restItem = item;
                return;
            }
            else if (successCount == item.count)
            {
                restItem = ItemInfo.Null;
            }
            else
            {
                // The rest keeps every field of the caller's item except count. Example: 5 units
                // with room for 3 leaves a rest of 2.
                restItem = item;
                restItem.count = item.count - successCount;

            }

            EventService.Trigger("Bag_Change");
        }

        /// <summary>
        /// Same one-unit-at-a-time approach, but it skips discovery, popups and the dirty flag. A
        /// fresh ItemInfo is built for each unit, so neither the caller's guid and properties nor
        /// one guid for several slots is used.
        /// </summary>
        public void ReceiveItemAsMuchAsPossibleDirectly(ItemInfo item,out ItemInfo restItem)
        {
            // Each unit is a new one-unit ItemInfo carrying the caller's endurance.
            var successCount = 0;
            for (int i = 0; i < item.count; i++)
            {
                var receiveItemInfo = ItemService.CreateItemInfo(item.itemId, 1, item.endurance,0);
                if (!TryReceiveItemDirectly(receiveItemInfo, out _))
                {
                    break;
                }
                successCount++;
            }

            if (successCount == 0)
            {
                // On zero success the caller's item comes back unchanged and no event is raised.
                restItem = item;
                return;
            }else if (successCount == item.count)
            {
                restItem = ItemInfo.Null;
            }
            else
            {
                // The partial remainder is a new ItemInfo built from id, remaining count and
                // endurance.
                restItem =ItemService.CreateItemInfo(item.itemId, item.count - successCount,item.endurance, 0);
            }
            EventService.Trigger("Bag_Change");
        }

        #endregion

        #endregion

        #region InventoryQuery

        //Query模式是针对一个背包容器进行搜寻：对容器加窗口函数:先搜索哪几个槽位,然后对这些索引进行过滤
        //query 模式下的背包,设计：阳铃自己背包不查询,卡牌的槽位留给卡牌掌管,其余常规插槽留给整理功能使用
        public class InventoryQuery
        {
            /// <summary>
            /// Set at construction and cleared by Dispose; every filter reads slots through it.
            /// </summary>
            private CommonInventory _inventory;

            /// <summary>
            /// The current set of candidate slot positions, narrowed by each filter call.
            /// </summary>
            private readonly List<int> _tempSlotIndexRecord;


            public InventoryQuery(CommonInventory inventory)
            {
                _inventory = inventory;
                _tempSlotIndexRecord = new List<int>();
            }

            /// <summary>
            /// Starts from every slot position in order, so callers must call Init before
            /// filtering; BeginQuery does this.
            /// </summary>
            public void Init()
            {
                _tempSlotIndexRecord.Clear();
                for (var i = 0; i < _inventory.SlotCount; i++)
                {
                    _tempSlotIndexRecord.Add(i);
                }
            }
            //获取类型为ext的数据
            public InventoryQuery AllExtTypeItem(ExtType ext)
            {
                // Walks backwards so RemoveAt does not skip entries. Empty slots and items whose
                // prototype lacks the ext type are dropped.
                for (var i = _tempSlotIndexRecord.Count - 1; i >= 0; i--)
                {
                    var searchIndex = _tempSlotIndexRecord[i];
                    var slots = _inventory.GetSlot(searchIndex);
                    if (!string.IsNullOrEmpty(slots.Item.itemId))
                    {
                        var itemPrototype = ItemService.GetItemPrototypeByItemId(slots.GetItemId());
                        if (!CheckExtType(itemPrototype.ExtTypes, ext))
                        {
                            _tempSlotIndexRecord.RemoveAt(i);
                        }
                    }
                    else
                    {
                        _tempSlotIndexRecord.RemoveAt(i);
                    }
                }

                return this;
            }

            /// <summary>
            /// A null ext type array matches nothing.
            /// </summary>
            private bool CheckExtType(ExtType[] extTypes, ExtType ext)
            {
                if (extTypes == null)
                {
                    return false;
                }

                for (var i = 0; i < extTypes.Length; i++)
                {
                    if (ext == extTypes[i])
                    {
                        return true;
                    }
                }

                return false;
            }

            // 获取所有非Empty的数据
            public InventoryQuery AllNotEmpty()
            {
                // Removes empty slots from the candidates; returning this allows chaining.
                for (var i = _tempSlotIndexRecord.Count - 1; i >= 0; i--)
                {
                    var searchIndex = _tempSlotIndexRecord[i];
                    var slot = _inventory.GetSlot(searchIndex);
                    if (slot.IsEmpty())
                    {
                        _tempSlotIndexRecord.RemoveAt(i);
                    }
                }

                return this;
            }


            //通过predicate 不断缩小返回类型 
            public InventoryQuery Where(Func<InventoryItemSlot, bool> predicate)
            {
                // The predicate gets a copy of each slot read at the moment of filtering.
                for (var i = _tempSlotIndexRecord.Count - 1; i >= 0; i--)
                {
                    //结果
                    var slot = _inventory.GetSlot(_tempSlotIndexRecord[i]);
                    //过滤条件
                    if (!predicate(slot))
                    {
                        //剔除掉不符合过滤条件的
                        _tempSlotIndexRecord.RemoveAt(i);
                    }
                }
                //Query对象本身,用于链式调用
                return this;
            }


            //以引用List方式返回最终结果
            public List<ItemReference> EndQuery()
            {
                // References are built from the serializableGuid of each remaining slot, in slot
                // order.
                var tempList = new List<ItemReference>();
                
                foreach (var slotIndex in _tempSlotIndexRecord)
                {
                    var slot = _inventory.GetSlot(slotIndex);
                    var itemInfo = slot.Item;
                    tempList.Add(ItemReference.CreateItemReference(_inventory, itemInfo.serializableGuid));
                }
                return tempList;
            }

            /// <summary>
            /// Same result as EndQuery, written into a caller-owned list that is cleared first.
            /// </summary>
            public void EndQueryNoAlloc(List<ItemReference> resultList)
            {
                resultList.Clear();
                foreach (var slotIndex in _tempSlotIndexRecord)
                {
                    var slot = _inventory.GetSlot(slotIndex);
                    var itemInfo = slot.Item;
                    resultList.Add(ItemReference.CreateItemReference(_inventory, itemInfo.serializableGuid));
                }
            }
            

            //清除过滤条件
            public void Clear()
            {
                // Empties the candidate set; Init is needed before the next use.
                _tempSlotIndexRecord.Clear();

            }

            /// <summary>
            /// Drops the bag link, so any later filter or end call on this query fails.
            /// </summary>
            public void Dispose()
            {
                _inventory = null;
            }


        }

        #endregion

        #region InventoryFactory

        //工厂方法
        public static class InventoryFactory
        {
            //用于模拟创建背包
            public static CommonInventory CreateInventory(int anlingSlotCount, int codySlotCount)
            {
                // Builds a bag of anlingSlotCount default slots followed by codySlotCount slots,
                // all left at level 0.
                var inventory = new CommonInventory();
                for (int i = 0; i < anlingSlotCount; i++)
                {
                    inventory.slotList.Add(new InventoryItemSlot());
                }

                for (int i = 0; i < codySlotCount; i++)
                {
                    // Only the second group is explicitly created unlocked; the first keeps
                    // whatever lock state a new slot has by default.
                    var slot = new InventoryItemSlot()
                    {
                        isLocked = false
                    };
                    inventory.slotList.Add(slot);

                }
                return inventory;
            }
        }

        #endregion

    }
}
