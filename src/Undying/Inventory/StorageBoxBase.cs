/*
 * Generic container over an ordered list of slots that gives out and takes in items and issues
 * ItemReferences keyed on each item's GUID. When counts from different slots or stacks are merged,
 * endurance is combined as a count-weighted average. Slot values are read, changed and written
 * back into the list, which keeps the change when T is a value type. The methods that receive
 * items, set slots, change endurance or provide at a slot call MarkDirty. IsDirty then reports
 * true only during the following frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Undying.Item;
using System.Linq;
using Undying.Service;
using Undying.Actor;

namespace Undying.Inventory
{
    /// <summary>
    /// 泛型箱子基类
    /// （可能用于：家居箱、储物箱、垃圾桶）
    /// </summary>
    [Serializable]
    public class StorageBoxBase<T> : GameActor, IStorageBox<T> where T : IItemSlot
    {
        /// <summary>
        /// Frame number during which IsDirty is true; MarkDirty sets it and ClearDirtyFlag resets
        /// it to 0.
        /// </summary>
        private int _dirtyFrameCount;

        public List<T> slots = new List<T>();

        /// <summary>
        /// Walks slots in order and takes up to the remaining count from each slot with a matching
        /// id. If the slots hold fewer than count, it returns false, but the items already taken
        /// stay removed and result still holds them.
        /// </summary>
        public bool TryProvideItem(string itemId, int count, out ItemInfo result)
        {
            int remain = count;
            result = ItemInfo.Null;
            for (int i = 0; i < slots.Count; i++)
            {
                T slot = slots[i];
                if (slot.GetItemId() == itemId)
                {
                    int taken = Mathf.Min(remain, slot.GetCount());
                    ItemInfo info = slot.Item;
                    info.count -= taken;
                    if (result.Equals(ItemInfo.Null))
                    {
                        result = ItemService.CreateItemInfo(itemId, taken, info.endurance);
                    }
                    else
                    {
                        // Count-weighted endurance: 3 taken at 10 plus 2 at 20 gives (3*10 + 20*2)
                        // / 5 = 14.
                        result = ItemService.CreateItemInfo(itemId, result.count + taken, (result.count*result.endurance + info.endurance*taken) / (result.count + taken));
                    }
                    remain -= taken;
                    // A slot drained to zero is reset to ItemInfo.Null so it counts as empty.
                    if (info.count == 0)
                    {
                        info = ItemInfo.Null;
                    }
                    slot.SetItem(info);
                }

                // Writing the copy back keeps the change when T is a struct.
                slots[i] = slot;

                if (remain == 0)
                {
                    break;
                }
            }

            if (remain == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sums counts over every matching slot; it does not stop at the first match.
        /// </summary>
        public int GetCanProvideCount(string itemId)
        {
            int count = 0;
            foreach (T current in slots)
            {
                if (current.GetItemId() == itemId)
                {
                    count += current.GetCount();
                }
            }

            return count;
        }

        public IEnumerable<ItemReference> GetAllItemReference()
        {
            // Produces one reference per slot, empty slots included, using each slot item's
            // serializableGuid.
            return slots.Select(x => ItemReference.CreateItemReference(this, x.Item.serializableGuid)).ToArray();
        }

        /// <summary>
        /// Matches on serializableGuid and returns the first match, or ItemInfo.Null.
        /// </summary>
        public ItemInfo GetItemInfo(ItemReference itemRef)
        {
            foreach (var slot in slots)
            {
                if (slot.Item.serializableGuid == itemRef.Guid)
                {
                    return slot.Item;
                }
            }

            return ItemInfo.Null;
        }

        /// <summary>
        /// Matches on the item's Guid property, not serializableGuid, and returns
        /// ItemReference.Null when no slot matches.
        /// </summary>
        public ItemReference GetItemReference(Guid guid)
        {
            foreach (var slot in slots)
            {
                if (slot.GetItem().Guid == guid)
                {
                    return ItemReference.CreateItemReference(this, guid);
                }
            }

            return ItemReference.Null;
        }

        /// <summary>
        /// Decays every edible item by globalRate; subclasses such as a fridge override this to
        /// choose a rate per slot.
        /// </summary>
        public virtual void UpdateEndurance(uint timeStamp, float globalRate)
        {
            if (slots == default) return;
            for (int i = 0; i < slots.Count; i++)
            {
                T itemSlot = slots[i];
                if (!itemSlot.IsEmpty())
                {
                    if (itemSlot.GetItem().GetPrototype().CheckExtType(ExtType.Edible))
                    {
                        itemSlot.SetItem(FreshnessService.UpdateFoodDecay(itemSlot.GetItem(), timeStamp, globalRate));
                        slots[i] = itemSlot;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the delta to every slot whose item matches the GUID, with no clamping, and marks
        /// the box dirty once per match.
        /// </summary>
        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                T slot = slots[i];
                if (slot.Item.serializableGuid == itemRef.Guid)
                {
                    ItemInfo info = slot.Item;
                    info.endurance += enduranceDelta;
                    slot.SetItem(info);
                    slots[i] = slot;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// The result is the length of the slot-index array InventoryService returns for an
        /// unlimited count, so it counts usable slots rather than items.
        /// </summary>
        public int GetCanReceiveCount(string itemId)
        {
            return InventoryService.GetInsertIndexArray(slots, itemId, int.MaxValue).Length;
        }

        public ItemInfo[] GetAllItem()
        {
            return slots.Where(x => !x.IsEmpty()).Select(x => (x.Item)).ToArray();
        }

        /// <summary>
        /// Clears and refills the caller's list, so the same list can be reused without a new array
        /// per call.
        /// </summary>
        public void GetAllItemsNoAlloc(List<ItemInfo> list)
        {
            list.Clear();
            foreach (var itemSlot in slots)
            {
                if (itemSlot.IsEmpty() == false)
                {
                    list.Add(itemSlot.Item);
                }
            }
        }

        /// <summary>
        /// result stays null on failure; on success each filled slot index is turned into a
        /// reference to the item now in that slot.
        /// </summary>
        public bool TryReceiveItem(ItemInfo itemInfo, out ItemReference[] result)
        {
            result = null;
            int[] slotIndices;
            bool received =
                InventoryService.TryReceiveItem(slots, itemInfo, out slotIndices);
            if (received)
            {
                result = slotIndices.Select(i => ItemReference.CreateItemReference(this, slots[i].GetItem().serializableGuid)).ToArray();
                MarkDirty();
            }
            return received;
        }

        public bool IsEmpty()
        {
            foreach (var itemSlot in slots)
            {
                if (!itemSlot.IsEmpty())
                {
                    return false;
                }
            }
            return true;
        }

        public IItemSlot GetSlot(int index)
        {
            return slots[index];
        }

        public List<T> GetSlots()
        {
            return slots;
        }

        /// <summary>
        /// References pointing at a different container are ignored, and nothing is marked dirty.
        /// </summary>
        public void SetSlotItem(ItemSlotReference slotReference, ItemInfo itemInfo)
        {
            if (slotReference.slotContainer != this)
            {
                return;
            }
            T slot = slots[slotReference.SlotIndex];
            slot.SetItem(itemInfo);
            slots[slotReference.SlotIndex] = slot;
            MarkDirty();
        }

        public int GetSlotCount()
        {
            return slots.Count;
        }

        /// <summary>
        /// Fails with a "BagFull" tip when the common inventory has no empty slot; otherwise
        /// provides one item from the first slot holding the peach wood sword id, and returns false
        /// if there is none.
        /// </summary>
        public bool TryProvidePeachWoodSword(out ItemInfo item)
        {
            item = ItemInfo.Null;
            bool result = false;
            if (!InventoryService.CommonInventory.HasEmptySlot())
            {
                UIService.ShowHudTip(Language.GetTheTranslation("BagFull"));
                return result;
            }
            var slotReferences = GetAllSlotReference();
            var slotReference = ItemSlotReference.Null;
            foreach (var reference in slotReferences)
            {
                if (reference.ItemId == "Item_Weapon_Melee_PeachWoodSword_T01")
                {
                    slotReference = reference;
                    result = true;
                    break;
                }
            }
            return result && TryProvideItemAtSlot(slotReference, 1, out item);
        }

        public bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count, out ItemInfo item)
        {
            var provided = InventoryService.TryProvideItemAtSlot(this.slots, slotRef.SlotIndex, count, out item);
            if (provided)
            {
                MarkDirty();
            }
            return provided;
        }

        /// <summary>
        /// Fails if the slot holds a different item or if the combined count would exceed the stack
        /// limit. Example: 4 at 100 plus 2 at 40 with a limit of 10 gives a count of 6 and
        /// endurance (400 + 80) / 6 = 80.
        /// </summary>
        public bool TryReceiveItemAt(ItemInfo item, int slotIndex, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;
            var itemInSlot = slots[slotIndex].Item;
            bool itemInSlotIsNull = itemInSlot.Equals(ItemInfo.Null);
            if (!itemInSlotIsNull && itemInSlot.itemId != item.itemId)
            {
                return false;
            }
            var desiredCount = itemInSlot.count + item.count;
            if (desiredCount > GetStackCount(item.itemId))
            {
                return false;
            }
            if (itemInSlotIsNull)
            {
                var emptySlot = slots[slotIndex];
                emptySlot.SetItem(item);
                slots[slotIndex] = emptySlot;
            }
            else
            {
                var newEndurance = (itemInSlot.count*itemInSlot.endurance + item.count*item.endurance)/desiredCount;
                var slot = slots[slotIndex];
                itemInSlot.count = desiredCount;
                itemInSlot.endurance = newEndurance;
                slot.SetItem(itemInSlot);
                slots[slotIndex] = slot;
            }
            itemRef = ItemReference.CreateItemReference(this, slots[slotIndex].Item.serializableGuid);
            MarkDirty();
            return true;
        }

        /// <summary>
        /// The stack limit always comes from the common inventory, so every box uses the same limit
        /// per item id.
        /// </summary>
        public int GetStackCount(string itemId)
        {
            return InventoryService.CommonInventory.GetStackCount(itemId);
        }

        public IEnumerable<ItemSlotReference> GetAllSlotReference()
        {
            var references = new ItemSlotReference[slots.Count];
            for (var i = 0; i < slots.Count; i++)
            {
                references[i] = new ItemSlotReference(this, i);
            }
            return references;
        }

        /// <summary>
        /// Every box of this class reports Household, whatever T is.
        /// </summary>
        public StorageType StorageType
        {
            get
            {
                return StorageType.Household;
            }
        }

        public bool IsDirty
        {
            get
            {
                // True only while the current frame equals the stored one: marked at frame 100, it
                // is true at 101 and false at 100 and 102.
                return Time.frameCount == _dirtyFrameCount;
            }
        }

        public void ClearDirtyFlag()
        {
            _dirtyFrameCount = 0;
        }

        public void MarkDirty()
        {
            _dirtyFrameCount = Time.frameCount + 1;
        }

        /// <summary>
        /// Does nothing with data.
        /// </summary>
        public void ChangeBegin(List<T> data)
        {

        }
    }
}
