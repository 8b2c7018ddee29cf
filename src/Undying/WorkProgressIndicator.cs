/*
 * Shows a work progress bar and a row of item icons totalling what a gather has produced so far.
 * AddItem merges counts by item id into a private list and redraws the icons. Clear empties the
 * list and resets the bar.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace Undying
{
    public class WorkProgressIndicator : MonoBehaviour
    {
        [SerializeField]
        private WorkProgressIndicatorItem[] icons;

        [SerializeField] 
        private Image progressSpriteRenderer;

        private void Start()
        {
            Refresh();
            SetProgress(0);
        }

        /// <summary>
        /// Icons map to list entries in order. Spare icons are hidden, and entries beyond the icon
        /// count are not shown.
        /// </summary>
        private void Refresh()
        {
            for (int i = 0; i < icons.Length; i++)
            {
                if (i < _items.Count)
                {
                    icons[i].gameObject.SetActive(true);
                    icons[i].SetItemInfo(_items[i].itemId, _items[i].count);
                }
                else
                {
                    icons[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Adding 1 and then 2 of the same id leaves one entry of 3. Writing the item back into the
        /// list keeps the change when ItemInfo is a value type, where the local is a copy.
        /// </summary>
        public void AddItem(string itemId, int count)
        {
            bool equalFind = false;
            for (int i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                if (item.itemId == itemId)
                {
                    item.count += count;
                    _items[i] = item;
                    equalFind = true;
                    break;
                }
            }

            if (!equalFind)
            {
                _items.Add(new ItemInfo(){itemId = itemId, count = count});
            }

            Refresh();
        }

        public void ClearItem()
        {
            _items.Clear();
            Refresh();
        }

        /// <summary>
        /// Unity clamps Image.fillAmount to the range 0 to 1.
        /// </summary>
        public void SetProgress(float progress)
        {
            progressSpriteRenderer.fillAmount = progress;
        }

        public void Clear()
        {
            ClearItem();
            SetProgress(0);
        }

        private List<ItemInfo> _items = new List<ItemInfo>();

        private void TestAddItem()
        {
            AddItem("Item_Material_EmptyBottle_T01", 1);
        }
    }
}
