using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying.Inventory
{
    /// <summary>
    /// A container made of indexed slots. The item edits it does not define itself are done here
    /// slot by slot: find the slot holding the guid, change its stack and write it back.
    /// </summary>
    public interface ISlotContainer : IItemContainer, IItemReceiver
    {
        IItemSlot GetSlot(int index);
        int GetSlotCount();
        IEnumerable<ItemSlotReference> GetAllSlotReference();
        bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count, out ItemInfo item);
        int GetCanReceiveCount(string itemId);

        /// <summary>
        /// Sets the item on the slot object itself, which reaches the container when its slots are
        /// objects; containers of value-type slots write the slot back themselves.
        /// </summary>
        void SetSlotItem(ItemSlotReference slotReference, ItemInfo itemInfo)
        {
            GetSlot(slotReference.SlotIndex).SetItem(itemInfo);
            MarkDirty();
        }

        /// <summary>
        /// How many units of itemId one slot holds, at least one.
        /// </summary>
        int GetStackCount(string itemId)
        {
            var prototype = ItemService.GetItemPrototypeByItemId(itemId);
            return prototype == null ? 1 : Mathf.Max(1, prototype.GetStackCount());
        }

        /// <summary>
        /// Puts the whole stack into one slot: an empty one, or one holding the same item with room
        /// left for all of it.
        /// </summary>
        bool TryReceiveItemAt(ItemInfo item, int slotIndex, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;
            if (slotIndex < 0 || slotIndex >= GetSlotCount() || item.count <= 0)
            {
                return false;
            }

            var slot = GetSlot(slotIndex);
            if (!slot.IsAvailable())
            {
                return false;
            }

            var stored = slot.GetItem();
            if (slot.IsEmpty())
            {
                if (string.IsNullOrEmpty(item.serializableGuid))
                {
                    item.RefreshGuid();
                }

                stored = item;
            }
            else if (stored.itemId == item.itemId && stored.count + item.count <= GetStackCount(item.itemId))
            {
                stored.endurance = (stored.endurance * stored.count + item.endurance * item.count) / (stored.count + item.count);
                stored.count += item.count;
            }
            else
            {
                return false;
            }

            SetSlotItem(new ItemSlotReference(this, slotIndex), stored);
            itemRef = ItemReference.CreateItemReference(this, stored.serializableGuid);
            return true;
        }

        void ClearSlot(ItemSlotReference slotReference)
        {
            SetSlotItem(slotReference, ItemInfo.Null);
        }

        bool HasEmptySlot()
        {
            for (var i = 0; i < GetSlotCount(); i++)
            {
                var slot = GetSlot(i);
                if (slot.IsAvailable() && slot.IsEmpty())
                {
                    return true;
                }
            }

            return false;
        }

        private int FindSlotIndex(string guid)
        {
            for (var i = 0; i < GetSlotCount(); i++)
            {
                if (!string.IsNullOrEmpty(guid) && GetSlot(i).GetItem().serializableGuid == guid)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Changes the stack named by itemRef and writes it back; nothing happens when no slot
        /// holds it.
        /// </summary>
        private void EditItem(ItemReference itemRef, Func<ItemInfo, ItemInfo> edit)
        {
            var index = FindSlotIndex(itemRef.Guid);
            if (index < 0)
            {
                return;
            }

            SetSlotItem(new ItemSlotReference(this, index), edit(GetSlot(index).GetItem()));
            MarkDirty();
        }

        void MarkDirty()
        {
        }

        ItemInfo IItemContainer.GetItemInfo(ItemReference itemRef)
        {
            var index = FindSlotIndex(itemRef.Guid);
            return index < 0 ? ItemInfo.Null : GetSlot(index).GetItem();
        }

        IEnumerable<ItemReference> IItemContainer.GetAllItemReference()
        {
            var result = new List<ItemReference>();
            for (var i = 0; i < GetSlotCount(); i++)
            {
                var item = GetSlot(i).GetItem();
                if (item.count > 0)
                {
                    result.Add(ItemReference.CreateItemReference(this, item.serializableGuid));
                }
            }

            return result;
        }

        /// <summary>
        /// Food in the slots decays with the time passed; other items keep their endurance.
        /// </summary>
        void IItemContainer.UpdateEndurance(uint timeStamp, float globalRate)
        {
            for (var i = 0; i < GetSlotCount(); i++)
            {
                var item = GetSlot(i).GetItem();
                var prototype = item.count > 0 ? ItemService.GetItemPrototypeByItemId(item.itemId) : null;
                if (prototype != null && prototype.CheckExtType(ExtType.Eatable))
                {
                    SetSlotItem(new ItemSlotReference(this, i), FreshnessService.UpdateFoodDecay(item, timeStamp, globalRate));
                }
            }
        }

        bool IItemContainer.CheckItemReferenceAvailable(ItemReference itemRef)
        {
            return FindSlotIndex(itemRef.Guid) >= 0;
        }

        void IItemContainer.ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            EditItem(itemRef, x =>
            {
                x.SetEndurance(x.endurance + enduranceDelta);
                return x;
            });
        }

        void IItemContainer.SetItemEndurance(ItemReference itemRef, float endurance)
        {
            EditItem(itemRef, x =>
            {
                x.SetEndurance(endurance);
                return x;
            });
        }

        /// <summary>
        /// The count stops at zero, and a stack that reaches zero leaves its slot empty.
        /// </summary>
        void IItemContainer.ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            EditItem(itemRef, x =>
            {
                x.count = Mathf.Max(0, x.count + countDelta);
                return x.count == 0 ? ItemInfo.Null : x;
            });
        }

        void IItemContainer.SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            EditItem(itemRef, x =>
            {
                x.timeStamp = timeStamp;
                return x;
            });
        }

        void SetItemId(ItemReference itemRef, string itemId)
        {
            EditItem(itemRef, x =>
            {
                x.itemId = itemId;
                return x;
            });
        }

        void IItemContainer.SetMutablePropertyValue(ItemReference itemReference, string propertyKey, Property value)
        {
            EditItem(itemReference, x =>
            {
                x.SetMutablePropertyValue(propertyKey, value);
                return x;
            });
        }
    }

    /// <summary>
    /// A slot container whose slots are of type T.
    /// </summary>
    public interface ISlotContainer<T> : ISlotContainer where T : IItemSlot
    {
        void ChangeBegin(List<T> data);
    }
}
