/*
 * Shows item slot references in up to three rows of slot widgets, filling rows of 15 in order.
 * SetSlots hides every active slot, appends the needed slot widgets to a shared list and then
 * refreshes each listed slot. SetSlots only appends, so earlier entries stay at the front of the
 * list until ClearSlots empties it.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.Inventory;

namespace Undying
{
    public class ItemSlotGrid : MonoBehaviour
    {
        [SerializeField]
        Transform[] slotRoot; 

        private List<UIItemSlot> _slots;
        public int emptyCount = 0;

        private void Awake()
        {
            _slots = new List<UIItemSlot>();

        }

        /// <summary>
        /// Indices outside the list are counted in emptyCount and ignored instead of throwing.
        /// </summary>
        public void SetSlot(int index, ItemSlotReference slotRef)
        {
            if(index < 0 || index >= _slots.Count)
            {
                emptyCount++;
                return;
            }
            
            _slots[index].gameObject.SetActive(true);
            _slots[index].Refresh(slotRef);
        }

        void ResetSlots()
        {
            for (int i = 0; i < 3; i++)
            {
                var slotsReset = slotRoot[i].GetComponentsInChildren<UIItemSlot>();
                foreach (var item in slotsReset)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        public void SetSlots(ItemSlotReference[] slotRefs)
        {
            ResetSlots();
            // Example: 20 references give one full row of 15 plus 5 slots taken from the second
            // row.
            int rowCount = slotRefs.Length / 15;
            int remainingSlots = slotRefs.Length % 15;

            for (var i = 0; i < rowCount; i++)
            {
                _slots.AddRange(slotRoot[i].GetComponentsInChildren<UIItemSlot>(true));
                slotRoot[i].gameObject.SetActive(true);
            }

            for (var i = 0; i < remainingSlots; i++)
            {
                // Includes inactive children so hidden slots can be picked, and takes only the
                // first remainingSlots of them.
                _slots.Add(slotRoot[rowCount].GetComponentsInChildren<UIItemSlot>(true)[i]);
                slotRoot[rowCount].gameObject.SetActive(true);
            }

            emptyCount = 0;
            for (int i = 0; i < _slots.Count; i++)
            {
                if(i < slotRefs.Length)
                {
                    SetSlot(i, slotRefs[i]);
                }
                else
                {
                    SetSlot(i, ItemSlotReference.Null);
                }
                
            }
        }

        public void ClearSlots()
        {
            _slots.Clear();
        }
    }
}
