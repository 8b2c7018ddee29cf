/*
 * Lightweight slot container backed by a list of ItemSlots that is filled through AddSlot. It
 * supports reading, clearing and renaming items in those slots and finding items by Guid. Several
 * queries return fixed values instead of inspecting the slots, and endurance, count and timestamp
 * updates are accepted without effect. Slot indexes are taken straight from references with no
 * check beyond the List indexer, so slots must be added before they are accessed.
 */
using System;
using System.Collections.Generic;
using Undying.Inventory;
using Undying.Item;

namespace Undying
{
    public class TempSlotContainer : Undying.Inventory.ISlotContainer<Undying.ItemSlot>
    {
        /// <summary>
        /// Appends without checking for duplicates or null; the new slot's index is the previous
        /// count, so the first slot added is index 0.
        /// </summary>
        public void AddSlot(ItemSlot slot) => slots.Add(slot);

        public void ClearSlot(ItemSlotReference slotReference)
        {
            // Reads the slot at the reference's index, sets it to ItemInfo.Null and stores it back
            // at the same index. An index outside the list throws from the List indexer.
            var slot = slots[slotReference.SlotIndex];
            slot.SetItem(Item.ItemInfo.Null); 
            slots[slotReference.SlotIndex] = slot;
        }

        public void SetSlotItem(ItemSlotReference slotReference, Item.ItemInfo itemInfo)
        {
            // Sets the item on the slot at the reference's index; an index outside the list
            // throws.
            slots[slotReference.SlotIndex].SetItem(itemInfo);
        }

        public Item.ItemInfo GetItemInfo(ItemReference itemRef)
        {
            // Ignores itemRef and returns the item in the first slot, so an empty list throws.
            return slots[0].Item;
        }

        public ItemReference GetItemReference(Guid guid)
        {
            // Linear scan: the first slot whose item Guid matches produces a reference built from
            // this container and that guid. No match, including an empty list, returns
            // ItemReference.Null.
            foreach (var itemSlot in slots)
            {
                if (itemSlot.GetItem().Guid == guid)
                {
                    return ItemReference.CreateItemReference(this, guid);
                }
            }

            return ItemReference.Null;
        }

        public void SetItemId(ItemReference itemRef, string itemId)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                var itemSlot = slots[i];
                var item = itemSlot.GetItem();
                // The reference's Guid is compared with the string form of the item's Guid. Every
                // matching slot is renamed, not just the first.
                if (item.Guid.ToString() == itemRef.Guid)
                {
                    item.itemId = itemId;
                    itemSlot.SetItem(item);
                }

                // Each slot is written back at its own index after the check, so changes made
                // through the local copy reach the list.
                slots[i] = itemSlot;
            }
        }

        /// <summary>
        /// Accepts the call and changes nothing, as do the other empty endurance, count and
        /// timestamp methods below.
        /// </summary>
        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
        }

        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
        }

        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
        }

        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
        }

        public void SetMutableProperties(ItemReference itemRef, List<Item.PropertyData> properties)
        {
            throw new System.NotImplementedException();
        }

        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            // Reports every reference as available without looking at the slots.
            return true;
        }

        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
        }

        /// <summary>
        /// Backing store for all slot access; list positions are the slot indexes carried by
        /// references.
        /// </summary>
        private List<ItemSlot> slots = new List<ItemSlot>();

        public int GetCanReceiveCount(string itemId)
        {
            // Returns 100 whatever the item id or slot contents.
            return 100;
        }

        public Item.ItemInfo[] GetAllItem()
        {
            throw new System.NotImplementedException();
        }

        public bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count, out Item.ItemInfo item)
        {
            throw new System.NotImplementedException();
        }

        public bool TryReceiveItemAt(Item.ItemInfo item, int slotIndex, out ItemReference itemRef)
        {
            throw new System.NotImplementedException();
        }

        public int GetStackCount(string itemId)
        {
            // Multiplies the prototype's stack count by the difficulty scale, and the int cast
            // truncates: 20 × 1.5 gives 30, while 5 × 0.5 = 2.5 gives 2.
            return (int)(Service.ItemService.GetItemPrototypeByItemId(itemId).GetStackCount() * DifficultyService.GetStackCountScale());
        }

        public IEnumerable<ItemSlotReference> GetAllSlotReference()
        {
            throw new NotImplementedException();
        }

        public void GetAllItemsNoAlloc(List<Item.ItemInfo> list)
        {
            throw new NotImplementedException();
        }

        public bool GetDirty()
        {
            throw new NotImplementedException();
        }

        public bool TryReceiveItem(Item.ItemInfo itemInfo, out ItemReference[] result)
        {
            throw new NotImplementedException();
        }

        public int GetSlotCount()
        {
            // Returns 1 regardless of how many slots have been added.
            return 1;
        }

        public int GetCanProvideCount(string itemId, bool considerEndurance = false)
        {
            throw new NotImplementedException();
        }

        public bool TryProvideItem(string itemId, int count, out Item.ItemInfo item)
        {
            throw new NotImplementedException();
        }

        public void ChangeBegin(List<ItemSlot> data)
        {
            throw new NotImplementedException();
        }

        public void Recover(List<ItemSlot> data = null)
        {
            throw new NotImplementedException();
        }

        public void ChangeBegin()
        {
            throw new NotImplementedException();
        }

        public Inventory.IItemSlot GetSlot(int index)
        {
            // Returns the same slot as GetSlotStrongType, typed as the inventory interface.
            return GetSlotStrongType(index);
        }

        public ItemSlot GetSlotStrongType(int index)
        {
            return slots[index];
        }

        public void ClearSlot()
        {
            throw new NotImplementedException();
        }

        void SetSlotItem(Item.ItemInfo item)
        {
            // Writes the item into the first slot only; it throws if no slot has been added.
            slots[0].SetItem(item);
        }

        public void Recover()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ItemReference> GetAllItemReference()
        {
            throw new NotImplementedException();
        }

        public bool HasEmptySlot()
        {
            throw new NotImplementedException();
        }

        public void SetTempLock(string guid, bool lockState)
        {
            throw new NotImplementedException();
        }

        public bool IsEmpty()
        {
            // True when no slot holds an item, including when the list is empty.
            foreach (var slot in slots)
            {
                if (!slot.IsEmpty) 
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A get-only auto-property with no initializer and no constructor to set it, so it is
        /// always false.
        /// </summary>
        public bool IsDirty { get; }

        public void ClearDirtyFlag()
        {
            throw new System.NotImplementedException();
        }

        public void MarkDirty()
        {
            throw new System.NotImplementedException();
        }

        public void SetMutablePropertyValue(ItemReference itemReference, string propertyKey, Item.Property value)
        {
            throw new System.NotImplementedException();
        }

        public bool TryProvideItem(ItemReference itemRef, out Item.ItemInfo item)
        {
            throw new System.NotImplementedException();
        }

        public int GetCanProvideCount(string itemId)
        {
            throw new System.NotImplementedException();
        }
    }
}
