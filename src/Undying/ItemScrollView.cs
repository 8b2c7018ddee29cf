/*
 * Shows a list of ScrollItemData in a FancyScrollView whose cell positions and selection are
 * driven by a Scroller. UpdateData fills ItemsSource and gives the scroller the same count.
 * Scroller position changes feed UpdatePosition, and each settled step, like every SelectCell
 * call, goes through UpdateSelection, which stores the index in the shared Context, refreshes the
 * cells and calls the single registered listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FancyScrollView;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// Scroll view.
    /// </summary>
    public class ItemScrollView : FancyScrollView<ScrollItemData, ItemScrollContext>
    {
        /// <summary>
        /// Scroller.
        /// </summary>
        [SerializeField] public Scroller scroller = default;

        /// <summary>
        /// Cell prefab.
        /// </summary>
        [SerializeField] GameObject cellPrefab = default;

        /// <summary>
        /// The on selection changed.
        /// </summary>
        Action<int> onSelectionChanged;

        /// <summary>
        /// Cell prefab.
        /// </summary>
        protected override GameObject CellPrefab => cellPrefab;

        /// <summary>
        /// Both registrations happen once here, so a scroller selection and a SelectCell call share
        /// UpdateSelection and its same-index check.
        /// </summary>
        void Start()
        {
            // scrollerのスクロール量を座標へ反映するコールバック
            scroller.OnValueChanged(position => UpdatePosition(position));
            // scrollerの1マス分のスクロールが終了した際に呼ばれるコールバック
            scroller.OnSelectionChanged(UpdateSelection);
        }

        /// <summary>
        /// Updates the data.
        /// </summary>
        /// <param name="items">Items.</param>
        public void UpdateData(IList<ScrollItemData> items)
        {
            UpdateContents(items);
            // The scroller's count comes from the same list, keeping its range in step with the
            // ItemsSource bounds that SelectCell and GetData check.
            scroller.SetTotalCount(items.Count);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="index">Index.</param>
        public ScrollItemData GetData(int index)
        {
            // Out-of-range indexes give null instead of throwing: with 3 items, GetData(3) and
            // GetData(-1) both return null.
            if (index < 0 || index >= ItemsSource.Count)
            {
                return null;
            }
            return ItemsSource[index];
        }

        /// <summary>
        /// Selects the next cell.
        /// </summary>
        public void SelectNextCell()
        {
            // Stepping past either end is dropped by SelectCell's bounds check, so there is no
            // wraparound.
            SelectCell(Context.SelectedIndex + 1);
        }

        /// <summary>
        /// Selects the prev cell.
        /// </summary>
        public void SelectPrevCell()
        {
            SelectCell(Context.SelectedIndex - 1);
        }

        /// <summary>
        /// Selects the cell .
        /// </summary>
        /// <param name="index">Index.</param>
        public void SelectCell(int index)
        {
            if (index < 0 || index >= ItemsSource.Count || index == Context.SelectedIndex)
            {
                return;
            }
            // scrollerを動かしてselectビューが呼ばれるようにする
            UpdateSelection(index);
            // The selection is applied before the 0.35 s scroll, so when the scroller later
            // reports the same index UpdateSelection returns early and the listener fires once.
            scroller.ScrollTo(index, 0.35f, EasingCore.Ease.OutCubic);
        }

        public int GetCurrentSelectionIndex()
        {
            return Context.SelectedIndex;
        }

        public void RemoveCurrentSelectCell()
        {
            // The selected item index is passed straight to RemoveCellFromPool; ItemsSource and
            // the scroller count stay unchanged.
            int index = Context.SelectedIndex;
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
            if (index < 0 || index > Pool.Count - 1)
            {
                return;
            }
            
            (Pool[index] as ItemScrollViewCell).currentPosition = position;
        }

        /// <summary>
        /// Each cell's Update lerps currentPosition toward its target every frame, so this sets
        /// where that eased movement starts for every pooled cell.
        /// </summary>
        public void SetAllCellInitPosition(float position)
        {
            for (int i = 0; i < Pool.Count; i++)
            {
                SetCellInitPosition(i, position);
            }
        }

        /// <summary>
        /// Ons the selection changed.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void OnSelectionChanged(Action<int> callback)
        {
            // Only one listener is held; a later call replaces the earlier one.
            onSelectionChanged = callback;
        }

        void UpdateSelection(int index)
        {
            if (Context.SelectedIndex == index)
            {
                return;
            }
            Context.SelectedIndex = index;
            Debug.Log("UpdateSelection:" + index);
            Refresh();

            onSelectionChanged?.Invoke(index);
        }
    }

    public class ScrollItemData
    {
        public string name;
        public Sprite icon;
        public string count;
        public string description;
        public string buffName;
        public Sprite buffIcon;
        public string twitchDropBenefitId;
    }
}
