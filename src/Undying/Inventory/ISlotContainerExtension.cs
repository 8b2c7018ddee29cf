using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Undying.Item;
using Undying.Service;

namespace Undying.Inventory
{
    /// <summary>
    /// The container edits called on a storage box or slot list held by its own type. Each forwards
    /// to the container's interface, so a container's own implementation still wins; the change
    /// snapshot is kept here for containers that keep none themselves.
    /// </summary>
    public static class ISlotContainerExtension
    {
        private static readonly ConditionalWeakTable<ISlotContainer, ItemInfo[]> Snapshots =
            new ConditionalWeakTable<ISlotContainer, ItemInfo[]>();

        /// <summary>
        /// How many more units of itemId a stack of count units can take in this container.
        /// </summary>
        public static int GetFreeSpaceToStore(ISlotContainer container, string itemId, int count)
        {
            return System.Math.Max(0, container.GetStackCount(itemId) - count);
        }

        public static void ChangeItemCount(this ISlotContainer container, ItemReference itemRef, int countDelta)
        {
            container.ChangeItemCount(itemRef, countDelta);
        }

        public static void SetItemEndurance(this ISlotContainer container, ItemReference itemRef, float endurance)
        {
            container.SetItemEndurance(itemRef, endurance);
        }

        public static void SetItemTimeStamp(this ISlotContainer container, ItemReference itemRef, uint timeStamp)
        {
            container.SetItemTimeStamp(itemRef, timeStamp);
        }

        public static bool CheckItemReferenceAvailable(this ISlotContainer container, ItemReference itemRef)
        {
            return container.CheckItemReferenceAvailable(itemRef);
        }

        public static void SetItemId(this ISlotContainer container, ItemReference itemRef, string itemId)
        {
            container.SetItemId(itemRef, itemId);
        }

        public static void ClearSlot(this ISlotContainer container, ItemSlotReference slotReference)
        {
            container.ClearSlot(slotReference);
        }

        public static bool TryProvideItem(this IItemProvider provider, ItemReference itemRef, out ItemInfo item)
        {
            return provider.TryProvideItem(itemRef, out item);
        }

        /// <summary>
        /// Sets the temp lock on the slot holding guid and writes the slot back into the box.
        /// </summary>
        public static void SetTempLock<T>(this StorageBoxBase<T> box, string guid, bool lockState) where T : IItemSlot
        {
            for (var i = 0; i < box.slots.Count; i++)
            {
                var slot = box.slots[i];
                if (!string.IsNullOrEmpty(guid) && slot.GetItem().serializableGuid == guid)
                {
                    slot.SetTempLock(lockState);
                    box.slots[i] = slot;
                    box.MarkDirty();
                    return;
                }
            }
        }

        /// <summary>
        /// Remembers the items of every slot, for Recover.
        /// </summary>
        public static void ChangeBegin(this ISlotContainer container)
        {
            var items = new ItemInfo[container.GetSlotCount()];
            for (var i = 0; i < items.Length; i++)
            {
                items[i] = container.GetSlot(i).GetItem();
            }

            Snapshots.AddOrUpdate(container, items);
        }

        /// <summary>
        /// Puts back the items remembered by the last ChangeBegin; nothing happens without one.
        /// </summary>
        public static void Recover(this ISlotContainer container)
        {
            if (!Snapshots.TryGetValue(container, out var items))
            {
                return;
            }

            for (var i = 0; i < items.Length && i < container.GetSlotCount(); i++)
            {
                container.SetSlotItem(new ItemSlotReference(container, i), items[i]);
            }
        }

        /// <summary>
        /// How many units of itemId the slots can still take, one index per unit.
        /// </summary>
        public static int[] GetInsertIndexArray<T>(this List<T> slots, string itemId) where T : IItemSlot
        {
            return InventoryService.GetInsertIndexArray(slots, itemId, int.MaxValue);
        }

        public static int GetCanProvideCount<T>(this List<T> slots, string itemId) where T : IItemSlot
        {
            return InventoryService.GetCanProvideCount(slots, itemId);
        }

        public static bool TryProvideItem<T>(this List<T> slots, string itemId, int count, out ItemInfo result) where T : IItemSlot
        {
            return InventoryService.TryProvideItem(slots, itemId, count, out result);
        }

        public static void PileItem<T>(this List<T> slots, ISlotContainer slotContainer) where T : IItemSlot
        {
            InventoryService.PileItem(slots, slotContainer);
        }
    }
}
