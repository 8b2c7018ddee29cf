/*
 * Displays one inventory slot: a stack of item entries shown as an icon and a count, plus
 * selection and equip marks. SetData stores the list; if it has entries, the icon comes from the
 * first entry's prototype and the count is the number of entries. An empty or null list blanks the
 * count and clears the equip mark.
 */
using System.Collections.Generic;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class UIInventorySlot : MonoBehaviour
    {
        public Undying.Dialog_Inventory inventory;

        public Image icon;
        public Text count;
        public Transform selectMark;
        public Transform equipMark;
        public ScrollRect scrollRect;

        public int bagIndex;

        /// <summary>
        /// Entries held in this slot; only the first one decides the icon.
        /// </summary>
        public List<Undying.Item.ItemInfo> SlotItems = new List<Undying.Item.ItemInfo>();

        private void Start()
        {
        }

        public void SetData(List<Undying.Item.ItemInfo> itemList)
        {
            SlotItems = itemList;

            bool isNull = itemList == null || itemList.Count == 0;
            // An empty or null list hides the icon and clears the count.
            icon.gameObject.SetActive(!isNull);

            // With three entries the count reads "3"; the equip mark is left as it is on this
            // path.
            if (!isNull && itemList.Count != 0)
            {
                ItemData itemData = ItemService.GetItemPrototypeByItemId(itemList[0].itemId);
                icon.sprite = ItemService.GetItemIcon(itemData.GetItemId());
                count.text = itemList.Count.ToString();
                return;
            }

            count.text = string.Empty;
            SetEuipStatus(false);
        }

        public void SetAsDragingItem()
        {
        }

        public void SetAsDropTarget()
        {
        }

        public void SetAsSelectSlot()
        {
        }

        /// <summary>
        /// Only toggles the selection marker; nothing else in the slot changes.
        /// </summary>
        public void SetSelection(bool isSelected)
        {
            selectMark.gameObject.SetActive(isSelected);
        }

        public void SetEuipStatus(bool equiped)
        {
            equipMark.gameObject.SetActive(equiped);
        }
    }
}
