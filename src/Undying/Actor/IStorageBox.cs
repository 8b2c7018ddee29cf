using System.Collections.Generic;
using Undying.Inventory;
using Undying.Item;

namespace Undying.Actor
{
    /// <summary>
    /// A storage box: a slot container the team can put items into and take items out of.
    /// </summary>
    public interface IStorageBox : ISlotContainer, IItemProvider
    {
        StorageType StorageType { get; }
        ItemInfo[] GetAllItem();
        void ClearDirtyFlag();

        /// <summary>
        /// A box gives out what its slots hold.
        /// </summary>
        IEnumerable<ItemReference> IItemProvider.GetAllItemReference()
        {
            return ((IItemContainer)this).GetAllItemReference();
        }

        /// <summary>
        /// Orders the stored stacks by item id, moving them into the available slots from the
        /// first one on.
        /// </summary>
        void SortStorage()
        {
            var indexes = new List<int>();
            var items = new List<ItemInfo>();
            for (var i = 0; i < GetSlotCount(); i++)
            {
                var slot = GetSlot(i);
                if (slot.IsAvailable())
                {
                    indexes.Add(i);
                    if (!slot.IsEmpty())
                    {
                        items.Add(slot.GetItem());
                    }
                }
            }

            items.Sort((a, b) => string.CompareOrdinal(a.itemId, b.itemId));
            for (var i = 0; i < indexes.Count; i++)
            {
                SetSlotItem(new ItemSlotReference(this, indexes[i]), i < items.Count ? items[i] : ItemInfo.Null);
            }

            MarkDirty();
        }
    }

    /// <summary>
    /// A storage box whose slots are of type T.
    /// </summary>
    public interface IStorageBox<T> : IStorageBox, ISlotContainer<T> where T : IItemSlot
    {
    }
}
