/*
 * Names a slot by its container and index, and turns it into a reference to the stack inside.
 * Validity is only a range check against the container's slot count. Equality compares the
 * container by reference and then the index.
 */
using System;
using Undying.Item;

namespace Undying.Inventory
{
    /// <summary>
    /// Names one slot by its container and index.
    /// </summary>
    [Serializable]
    public struct ItemSlotReference : IEquatable<ItemSlotReference>
    {
        /// <summary>
        /// Index -1 keeps Null apart from default(ItemSlotReference), which has index 0 and so does
        /// not equal Null.
        /// </summary>
        public static readonly ItemSlotReference Null = new ItemSlotReference(null, -1);

        public ISlotContainer slotContainer;
        public int SlotIndex;

        public ItemSlotReference(ISlotContainer container, int slotIndex)
        {
            slotContainer = container;
            SlotIndex = slotIndex;
        }

        public bool IsValid()
        {
            return slotContainer != null && SlotIndex >= 0 && SlotIndex < slotContainer.GetSlotCount();
        }

        public IItemSlot GetItemSlot()
        {
            // There is no range check here, so ItemId and Count depend on the caller holding an
            // index that IsValid accepts.
            return slotContainer.GetSlot(SlotIndex);
        }

        public string ItemId => GetItemSlot().GetItemId();
        public int Count => GetItemSlot().GetCount();

        public void SetItem(ItemInfo itemInfo)
        {
            slotContainer.SetSlotItem(this, itemInfo);
        }

        /// <summary>
        /// The reference of the item the slot holds now, or ItemReference.Null for an empty slot.
        /// </summary>
        public ItemReference GetItemReference()
        {
            if (!IsValid())
            {
                return ItemReference.Null;
            }

            var item = GetItemSlot().GetItem();
            // An empty slot, or a slot container that is not also an item container, has no stack
            // to name.
            if (item.count == 0 || !(slotContainer is IItemContainer container))
            {
                return ItemReference.Null;
            }

            // The reference is keyed by the stack's guid, so it follows the stack rather than this
            // slot.
            return ItemReference.CreateItemReference(container, item.serializableGuid);
        }

        public bool Equals(ItemSlotReference other)
        {
            return slotContainer == other.slotContainer && SlotIndex == other.SlotIndex;
        }

        public override bool Equals(object obj) => obj is ItemSlotReference other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(slotContainer, SlotIndex);

        public static bool operator ==(ItemSlotReference a, ItemSlotReference b) => a.Equals(b);

        public static bool operator !=(ItemSlotReference a, ItemSlotReference b) => !a.Equals(b);
    }
}
