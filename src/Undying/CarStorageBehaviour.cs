/*
 * Exposes the player car's cargo area as a storage box and as an interaction target in the scene.
 * Almost every storage member forwards straight to the PlayerCar actor held by the linked
 * PlayerCarBehaviour, so item state lives in that actor and not here. The two mutable-property
 * setters throw NotSupportedException instead of forwarding. SortStorage adds local logic: it
 * first merges partial stacks of the same item across slots, then reorders the actor's slot list
 * in place with a comparer built on item prototypes from ItemService.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Undying.Actor;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public class CarStorageBehaviour : MonoBehaviour, IStorageBox, IInteractTarget
    {
        /// <summary>
        /// Source of the actor that every forwarding member uses; it must be assigned in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private PlayerCarBehaviour car;
        /// <summary>
        /// Localization term that GetDialogTitle passes to LanguageService to build the title.
        /// </summary>
        [SerializeField] private string titleTerm = "车斗";

        /// <summary>
        /// Interaction settings are constants: always available, reachable within 10 units,
        /// priority 0.
        /// </summary>
        public bool Available => true;
        public float InteractDistance => 10f;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Never exposes another type: target is left at default and the call reports false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }


        public IEnumerable<ItemReference> GetAllItemReference()
        {
            return CarActor.GetAllItemReference();
        }

        public bool TryProvideItem(string itemId, int count, out ItemInfo item)
        {
            return CarActor.TryProvideItem(itemId, count, out item);
        }

        public bool TryProvideItem(ItemReference itemRef, out ItemInfo item)
        {
            return CarActor.TryProvideItem(itemRef, out item);
        }

        public int GetCanProvideCount(string itemId)
        {
            return CarActor.GetCanProvideCount(itemId);
        }

        public bool TryReceiveItem(ItemInfo item, out ItemReference[] result)
        {
            return CarActor.TryReceiveItem(item, out result);
        }

        public ItemInfo GetItemInfo(ItemReference itemRef)
        {
            return CarActor.GetItemInfo(itemRef);
        }

        public ItemReference GetItemReference(Guid guid)
        {
            return CarActor.GetItemReference(guid);
        }

        public void SetItemId(ItemReference itemRef, string itemId)
        {
            CarActor.SetItemId(itemRef, itemId);
        }

        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
            CarActor.UpdateEndurance(timeStamp, globalRate);
        }

        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
            CarActor.SetItemEndurance(itemRef, endurance);
        }

        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            CarActor.ChangeItemEndurance(itemRef, enduranceDelta);
        }

        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            CarActor.ChangeItemCount(itemRef, countDelta);
        }

        /// <summary>
        /// Mutable item properties cannot be changed through the car storage; this method and
        /// SetMutablePropertyValue both throw NotSupportedException.
        /// </summary>
        public void SetMutableProperties(ItemReference itemRef, List<PropertyData> properties)
        {
            throw new NotSupportedException();
        }

        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            return CarActor.CheckItemReferenceAvailable(itemRef);
        }

        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            CarActor.SetItemTimeStamp(itemRef, timeStamp);
        }

        public int GetCanReceiveCount(string itemId)
        {
            return CarActor.GetCanReceiveCount(itemId);
        }

        public ItemInfo[] GetAllItem()
        {
            return CarActor.GetAllItem();
        }

        public void GetAllItemsNoAlloc(List<ItemInfo> list)
        {
            CarActor.GetAllItemsNoAlloc(list);
        }

        public void SetTempLock(string guid, bool lockState)
        {
            CarActor.SetTempLock(guid, lockState);
        }

        public bool IsEmpty()
        {
            return CarActor.IsEmpty();
        }

        /// <summary>
        /// Dirty state is the actor's own flag, so ClearDirtyFlag and MarkDirty here act on the
        /// same value that other users of the actor see.
        /// </summary>
        public bool IsDirty => CarActor.IsDirty;

        public void ClearDirtyFlag()
        {
            CarActor.ClearDirtyFlag();
        }

        public void MarkDirty()
        {
            CarActor.MarkDirty();
        }

        public void SetMutablePropertyValue(ItemReference itemReference, string propertyKey, Property value)
        {
            throw new NotSupportedException();
        }

        public void ChangeBegin()
        {
            CarActor.ChangeBegin();
        }

        public IItemSlot GetSlot(int index)
        {
            return CarActor.GetSlot(index);
        }

        public void SetSlotItem(ItemSlotReference slotReference, ItemInfo itemInfo)
        {
            CarActor.SetSlotItem(slotReference, itemInfo);
        }

        public void Recover()
        {
            CarActor.Recover();
        }

        public int GetSlotCount()
        {
            return CarActor.GetSlotCount();
        }

        public void ClearSlot(ItemSlotReference slotReference)
        {
            CarActor.ClearSlot(slotReference);
        }

        public bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count, out ItemInfo item)
        {
            return CarActor.TryProvideItemAtSlot(slotRef, count, out item);
        }

        public bool TryReceiveItemAt(ItemInfo item, int slotIndex, out ItemReference itemRef)
        {
            return CarActor.TryReceiveItemAt(item, slotIndex, out itemRef);
        }

        public int GetStackCount(string itemId)
        {
            return CarActor.GetStackCount(itemId);
        }

        public IEnumerable<ItemSlotReference> GetAllSlotReference()
        {
            return CarActor.GetAllSlotReference();
        }

        /// <summary>
        /// Piling runs before sorting so the comparer sees merged stacks. The sort moves slot
        /// objects within the actor's list, so a slot index taken before the sort may point at a
        /// different item afterwards.
        /// </summary>
        public void SortStorage()
        {
            PileItem();
            // List.Sort is not stable, so slots that the comparer ranks equal may swap places.
            CarActor.slots.Sort(CompareStorageItem);
        }

        /// <summary>
        /// Room left in the stack is the stack limit for the item id minus the current count,
        /// floored at zero. With a limit of 20, a count of 15 gives 5 and a count of 25 gives 0.
        /// </summary>
        public int GetFreeSpaceToStore(ItemInfo item)
        {
            int freeSpace = GetStackCount(item.itemId) - item.count;

            if (freeSpace < 0)
            {
                return 0;
            }

            return freeSpace;
        }

        /// <summary>
        /// Merges stacks of the same item id in place. Each available, non-empty slot that is not
        /// full takes items from every other available, non-empty, not-full slot with the same id,
        /// in list order. Example with a limit of 20: the target holds 15 and a later slot holds 8;
        /// the free space of 5 is less than 8, so the target becomes 20 and the other slot keeps 3.
        /// Had the other slot held 4, the target would become 19 and the other slot would be set to
        /// ItemInfo.Null.
        /// </summary>
        private void PileItem()
        {
            List<ItemSlot> targetContainer = CarActor.slots;

            for (int i = 0; i < targetContainer.Count; i++)
            {
                ItemSlot targetItem = targetContainer[i];

                if (!targetItem.GetItem().Equals(ItemInfo.Null) && GetFreeSpaceToStore(targetItem.GetItem()) != 0 &&
                    targetItem.IsAvailable())
                {
                    for (int j = 0; j < targetContainer.Count; j++)
                    {
                        if (i != j)
                        {
                            ItemSlot tempItem = targetContainer[j];

                            if (!tempItem.GetItem().Equals(ItemInfo.Null) && GetFreeSpaceToStore(tempItem.GetItem()) != 0 &&
                                (tempItem.Item.itemId == targetItem.Item.itemId) && tempItem.IsAvailable())
                            {
                                // Free space is read again on each pass because earlier merges in
                                // this inner loop may already have filled the target.
                                int freeSpace = GetFreeSpaceToStore(targetItem.GetItem());
                                int pileCount = tempItem.GetCount();

                                if (freeSpace >= pileCount)
                                {
                                    ItemInfo targetInfo = targetItem.GetItem();
                                    targetInfo.count = targetInfo.count + pileCount;
                                    targetItem.SetItem(targetInfo);
                                    // The whole donor stack fit, so the donor slot is emptied
                                    // rather than left at a count of zero.
                                    tempItem.SetItem(ItemInfo.Null);
                                }
                                else
                                {
                                    ItemInfo targetInfo = targetItem.GetItem();
                                    targetInfo.count = targetInfo.count + freeSpace;
                                    targetItem.SetItem(targetInfo);

                                    ItemInfo tempInfo = tempItem.GetItem();
                                    tempInfo.count = tempInfo.count - freeSpace;
                                    tempItem.SetItem(tempInfo);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ordering used by SortStorage: available slots come before unavailable ones, then filled
        /// slots before empty ones, and two empty slots rank equal. Filled slots are ordered by
        /// prototype base type ascending, then item value descending, then item id by ordinal
        /// comparison, then stack count descending.
        /// </summary>
        private int CompareStorageItem(ItemSlot a, ItemSlot b)
        {
            // Availability ranks above content, so an unavailable filled slot still sorts after an
            // available empty one.
            if (!a.IsAvailable() && b.IsAvailable())
            {
                return 1;
            }

            if (a.IsAvailable() && !b.IsAvailable())
            {
                return -1;
            }

            if (a.GetItem().Equals(ItemInfo.Null))
            {
                if (!b.GetItem().Equals(ItemInfo.Null))
                {
                    return 1;
                }
            }

            if (!a.GetItem().Equals(ItemInfo.Null))
            {
                if (b.GetItem().Equals(ItemInfo.Null))
                {
                    return -1;
                }
            }

            if (a.GetItem().Equals(ItemInfo.Null))
            {
                if (b.GetItem().Equals(ItemInfo.Null))
                {
                    return 0;
                }
            }

            // Only reached when both slots hold an item.
            var itemDataA = ItemService.GetItemPrototypeByItemId(a.GetItemId());
            var itemDataB = ItemService.GetItemPrototypeByItemId(b.GetItemId());

            var typeA = (int)itemDataA.BASETYPE;
            var typeB = (int)itemDataB.BASETYPE;

            int typeA_toB = typeA.CompareTo(typeB);

            if (typeA_toB != 0)
            {
                return typeA_toB;
            }

            // Operands are swapped so that higher-valued items come first; with values 50 for a
            // and 10 for b, the result is -1.
            int priceA_toB = itemDataB._Itemvalue.CompareTo(itemDataA._Itemvalue);

            if (priceA_toB != 0)
            {
                return priceA_toB;
            }

            int nameResult = string.Compare(itemDataA.GetItemId(), itemDataB.GetItemId(), StringComparison.Ordinal);

            if (nameResult != 0)
            {
                return nameResult;
            }

            int countA = a.Item.count;
            int countB = b.Item.count;

            // Also swapped: of two stacks of the same item, the larger one sorts first.
            return countB.CompareTo(countA);
        }

        public StorageType StorageType => StorageType.CarStorage;


        /// <summary>
        /// Read on every call, so the storage follows whatever actor the car behaviour is currently
        /// bound to; in the shown code that actor is set only by Bind.
        /// </summary>
        private PlayerCar CarActor => car.Actor;
    }
}
