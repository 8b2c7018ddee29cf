/*
 * Runs a FancyScrollView list of craftable items whose selection is driven by the Scroller and by
 * cell clicks. Selection state lives in the shared Context: SelectCell checks the index and then
 * scrolls, UpdateSelection stores it and refreshes the cells, and one optional callback reports
 * each change. Call UpdateData before selecting so that ItemsSource and the scroller's total count
 * agree. The cell-position helpers write straight into pooled CraftItemScrollViewCell instances.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using EasingCore;
using FancyScrollView;
using UnityEngine;
using Undying.Inventory;
using UnityEngine.Serialization;

namespace Undying
{
    public class CraftItemScrollView : FancyScrollView<CraftScrollItemData,ItemScrollContext>
    {
        [SerializeField] public Scroller scroller = default;
        [SerializeField] private GameObject cellPrefab = default;
        
        Action<int> onSelectionChanged;

        protected override GameObject CellPrefab => cellPrefab;

        public IList<CraftScrollItemData> DataItemSource => ItemsSource;
        
        void Awake()
        {
            // Cells report clicks through the shared Context, so a click goes through the same
            // bounds and same-index checks as keyboard selection.
            Context.OnCellClicked = SelectCell;
        }

        void Start()
        {
            // The scroller drives cell layout through UpdatePosition and reports a settled
            // selection to UpdateSelection, so both selection paths end in the same place.
            scroller.OnValueChanged(position => UpdatePosition(position));
            scroller.OnSelectionChanged(UpdateSelection);
        }

        public void UpdateData(IList<CraftScrollItemData> items)
        {
            UpdateContents(items);
            // The total count bounds the scroller. Setting it after the contents keeps ScrollTo
            // targets in step with the new ItemsSource.
            scroller.SetTotalCount(items.Count);  
        }

        public void SelectNextCell()
        {
            // The check in SelectCell drops any step past either end. For example, with 5 items
            // and index 4 selected, the next index 5 is ignored, so the list does not wrap.
            SelectCell(Context.SelectedIndex + 1);
        }

        public void SelectPrevCell()
        {
            SelectCell(Context.SelectedIndex - 1);
        }

        public void SelectCell(int index)
        {

            // An index that is out of range or already selected returns with no refresh and no
            // scroll animation.
            if (index < 0 || index >= ItemsSource.Count || index == Context.SelectedIndex)
            {
                return;
            }
          
            UpdateSelection(index);
            // The selection updates at once and the view then animates to the cell over 0.35 s
            // with an OutCubic ease.
            scroller.ScrollTo(index, 0.35f, Ease.OutCubic);
            
        }

        public int GetCurrentSelectionIndex()
        {
            return Context.SelectedIndex;
        }

        public void RemoveCurrentSelectCell()
        {
            var index = Context.SelectedIndex;
            RemoveCellFromPool(index);
        }
        
        public void SetCurrentScrollPosition(float position)
        {
            scroller.SetCurrentScrollPosition(position);
        }

        public void ScrollTo(int index, float duration)
        {
            scroller.ScrollTo(index, duration);
        }

        public void SetCellInitPosition(int index, float position)
        {
            // This bound is on the cell Pool, not on ItemsSource, so the index is a pooled cell
            // and not a data item.
            if (index < 0 || index > Pool.Count - 1)
            {
                return;
            }
            
            var cell = Pool[index] as CraftItemScrollViewCell;
            cell.currentPosition = position;
        }

        public void SetAllCellInitPosition(float position)
        {
            for (int i = 0; i < Pool.Count; i++)
            {
                SetCellInitPosition(i, position);
            }
        }

        public CraftItemScrollViewCell GetCellByIndex(int index)
        {
            return Pool[index] as CraftItemScrollViewCell;
        }


        void UpdateSelection(int index)
        {
            // The scroller also calls this after a ScrollTo started from SelectCell lands. The
            // same-index guard stops a second Refresh and a second callback.
            if (Context.SelectedIndex == index)
            {
                return;
            }
            
            Context.SelectedIndex = index;
            Refresh();

            onSelectionChanged?.Invoke(index);
        }

        public void OnSelectionChanged(Action<int> callback)
        {
            // This holds a single callback, so each call replaces the one before instead of adding
            // to it.
            onSelectionChanged = callback;
        }
     
    }
}
