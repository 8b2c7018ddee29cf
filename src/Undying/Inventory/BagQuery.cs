/*
 * Filters a bag's slots by narrowing a list of slot indexes, then turns the survivors into item
 * references. Init loads every index, AllNotEmpty and Where remove non-matching ones and can be
 * chained, and EndQuery or EndQueryNoAlloc read the result. Bag.BeginQuery creates one instance
 * per bag and reuses it.
 */
using System;
using System.Collections.Generic;


namespace Undying.Inventory
{
    public class BagQuery
    {
        /// <summary>
        /// Slots are read through this bag at every step, so they reflect its contents when each
        /// filter runs.
        /// </summary>
        private Bag _bag;

        public BagQuery(Bag bag)
        {
            _bag = bag;
            _tempSlotIndexRecord = new List<int>();
        }


        /// <summary>
        /// 临时记录slot下标
        /// </summary>
        private readonly List<int> _tempSlotIndexRecord;


        /// <summary>
        /// Must run before filtering; without it the index list is empty and every query returns
        /// nothing.
        /// </summary>
        public void Init()
        {
            _tempSlotIndexRecord.Clear();
            for (int i = 0; i < _bag.SlotCount; i++)
            {
                _tempSlotIndexRecord.Add(i);
            }
        }

        public BagQuery AllNotEmpty()
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (var index = _tempSlotIndexRecord.Count - 1; index >= 0; index--)
            {
                var slot = _bag.GetSlot(_tempSlotIndexRecord[index]);
                if (slot.IsEmpty)
                {
                    _tempSlotIndexRecord.RemoveAt(index);
                }
            }

            return this;
        }

        public BagQuery Where(Func<ItemSlot, bool> predicate)
        {
            for (var index = _tempSlotIndexRecord.Count - 1; index >= 0; index--)
            {
                var slot = _bag.GetSlot(_tempSlotIndexRecord[index]);
                if (!predicate(slot))
                {
                    _tempSlotIndexRecord.RemoveAt(index);
                }
            }

            return this;
        }

        public List<ItemReference> EndQuery()
        {
            var result = new List<ItemReference>();
            foreach (var slotIndex in _tempSlotIndexRecord)
            {
                var item = _bag.GetSlot(slotIndex).Item;
                // Builds references from the item's Guid value, while EndQueryNoAlloc uses the
                // serializable guid string. Empty slots stay in the result unless AllNotEmpty was
                // applied.
                result.Add(ItemReference.CreateItemReference(_bag, item.Guid));
            }

            return result;
        }

        /// <summary>
        /// Clears and fills a caller-owned list so repeated queries can reuse it.
        /// </summary>
        public void EndQueryNoAlloc(List<ItemReference> resultList)
        {
            resultList.Clear();
            foreach (var slotIndex in _tempSlotIndexRecord)
            {
                var item = _bag.GetSlot(slotIndex).Item;
                resultList.Add(ItemReference.CreateItemReference(_bag, item.serializableGuid));
            }
            
        }

        public void Clear()
        {
            _tempSlotIndexRecord.Clear();
        }

        public void Dispose()
        {
            // Drops the bag, so this query must not be used afterwards.
            _bag = null;
        }
    }
}
