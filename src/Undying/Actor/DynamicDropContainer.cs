/*
 * Keeps a serializable list of actors dropped into a level and serves the item actors among them
 * as an item container. Lookups, endurance updates and removals all scan DynamicActors linearly
 * and skip non-item actors such as traps. Edited item info is written back to its actor by
 * assignment. TryProvideDropItems takes stock from the end of the list and raises
 * OnDynamicActorChanged so a bound behaviour can rebuild its scene objects.
 */
using System;
using System.Collections.Generic;
using Undying.Item;

namespace Undying.Actor
{
    [Serializable]
    public partial class DynamicDropContainer : GameActor, Inventory.IItemContainer, IItemProvider, IItemReceiver
    {
        /// <summary>
        /// Mixed list of item, trap and other actors; order matters to TryProvideDropItems, which
        /// consumes from the end.
        /// </summary>
        public List<GameActor> DynamicActors = new List<GameActor>();
        /// <summary>
        /// Not serialized; the behaviour sets it on bind, and it fires only when
        /// TryProvideDropItems took at least one item.
        /// </summary>
        [NonSerialized] public Action OnDynamicActorChanged; 
        
        /// <summary>
        /// Matches on serializableGuid and returns ItemInfo.Null when no item actor has it.
        /// </summary>
        public ItemInfo GetItemInfo(Inventory.ItemReference itemRef)
        {
            foreach (var actor in DynamicActors)
            {
                if(actor is ItemActor itemActor && itemActor.itemInfo.serializableGuid == itemRef.Guid)
                {
                    return itemActor.itemInfo;
                }
            }

            return ItemInfo.Null;
        }

        /// <summary>
        /// Matches on itemInfo.Guid rather than serializableGuid, and returns ItemReference.Null
        /// when absent.
        /// </summary>
        public Inventory.ItemReference GetItemReference(Guid guid)
        {
            foreach (var actor in DynamicActors)
            {
                if (actor is ItemActor itemActor && itemActor.itemInfo.Guid == guid)
                {
                    return Inventory.ItemReference.CreateItemReference(this, guid);
                }
            }

            return Inventory.ItemReference.Null;
        }

        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
            foreach (var actor in DynamicActors)
            {
                // Only items whose prototype has the Perishable extension decay; the decayed info
                // is written back to the actor.
                if (actor is ItemActor itemActor && Service.ItemService.GetItemPrototypeByItemId(itemActor.itemInfo.itemId).CheckExtType(ExtType.Perishable))
                {
                    var newInfo = Service.FreshnessService.UpdateFoodDecay(itemActor.itemInfo, timeStamp, globalRate);
                    itemActor.itemInfo = newInfo;
                }
            }
        }

        public void ChangeItemEndurance(Inventory.ItemReference itemRef, float enduranceDelta)
        {
            foreach (var actor in DynamicActors)
            {
                if (actor is ItemActor itemActor && itemActor.itemInfo.serializableGuid == itemRef.Guid)
                {
                    var newInfo = itemActor.itemInfo;
                    // Endurance is clamped at zero from below only; the first matching item is
                    // updated and the scan stops.
                    newInfo.endurance += enduranceDelta;

                    if (newInfo.endurance < 0)
                    {
                        newInfo.endurance = 0;
                    }

                    itemActor.itemInfo = newInfo;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the caller's list first, then fills it with every item actor's info, including
        /// any that equal ItemInfo.Null.
        /// </summary>
        public void GetAllItemsNoAlloc(List<ItemInfo> list)
        {
            list.Clear();
            foreach (var actor in DynamicActors)
            {
                if (actor is ItemActor itemActor)
                {
                    list.Add(itemActor.itemInfo);
                }
            }
        }

        public IEnumerable<Inventory.ItemReference> GetAllItemReference()
        {
            var result = new List<Inventory.ItemReference>();
            foreach (var actor in DynamicActors)
            {
                if (actor is ItemActor itemActor)
                {
                    result.Add(Inventory.ItemReference.CreateItemReference(this, itemActor.itemInfo.serializableGuid));
                }
            }

            return result.ToArray();
        }

        public bool IsEmpty()
        {
            foreach (var actor in DynamicActors)
            {
                if (actor is ItemActor)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsDirty => false;

        /// <summary>
        /// Scans the whole list by reference and removes only the last occurrence; nothing happens
        /// if the actor is absent.
        /// </summary>
        public void RemoveActor(GameActor dynamicActor)
        {
            int index = -1;
            for (int i = 0; i < DynamicActors.Count; i++)
            {
                if (ReferenceEquals(DynamicActors[i], dynamicActor))
                {
                    index = i;
                }
            }

            if (index != -1)
            {
                DynamicActors.RemoveAt(index);
            }
        }

        public void AddActor(GameActor actor)
        {
            DynamicActors.Add(actor);
        }

        /// <summary>
        /// Unlike GetAllItemsNoAlloc, entries equal to ItemInfo.Null are left out.
        /// </summary>
        public ItemInfo[] GetAllDropItems()
        {
            List<ItemInfo> list = new List<ItemInfo>();
            foreach (var actor in DynamicActors)
            {
                if (actor is ItemActor itemActor)
                {
                    if (!itemActor.itemInfo.Equals(ItemInfo.Null))
                    {
                        list.Add(itemActor.itemInfo);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Takes up to count of itemId from the newest stacks backward; result is a fresh item
        /// carrying the taken count. Example: stacks A3, B2, A4 and a request for 5 A remove A4,
        /// skip B, cut A3 to 2 and return true with count 5.
        /// </summary>
        public bool TryProvideDropItems(string itemId, int count, out ItemInfo result)
        {
            result = Service.ItemService.CreateItemInfo(itemId,0);
            int checkCount = 0;
            for (int i = DynamicActors.Count-1; i >= 0; i--)
            {
                if (DynamicActors[i] is ItemActor itemActor)
                {
                    var itemInfo = itemActor.itemInfo;
                    if (itemInfo.itemId != itemId)
                    {
                        continue;
                    }
                        
                    // A stack that exactly fills the request is removed whole and the loop goes
                    // on; the next matching stack then enters this branch with delta 0 and only
                    // ends the loop.
                    if (itemInfo.count + checkCount > count)
                    {
                        var delta = count - checkCount;
                        // The shrunk stack keeps its own info and only its count is edited.
                        itemInfo.count -= delta;
                        itemActor.itemInfo = itemInfo;
                        checkCount = count;
                        break;
                    }
                    checkCount += itemInfo.count;
                    DynamicActors.RemoveAt(i);
                }
            }
            result.count = checkCount;
            
            if (checkCount > 0)
            {
                OnDynamicActorChanged?.Invoke();
            }

            // If stock runs short, every matching stack is gone and false is returned, with
            // result.count holding what was taken.
            if (checkCount == count)
            {
                return true;
            }

            return false;
        }
    }
}
