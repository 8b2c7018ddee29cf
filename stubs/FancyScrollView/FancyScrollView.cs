// Stand-in for FancyScrollView (namespace FancyScrollView): the scroll view base with its pool of cells, the cell base and the scroller.
using System;
using System.Collections.Generic;
using EasingCore;
using UnityEngine;

namespace FancyScrollView
{
    /// <summary>
    /// One cell: shows the item at <see cref="Index"/> and is placed by a position in 0..1
    /// across the view.
    /// </summary>
    public abstract class FancyScrollViewCell<TItemData, TContext> : MonoBehaviour where TContext : class, new()
    {
        public int Index { get; set; } = -1;
        public virtual bool IsVisible => gameObject.activeSelf;
        protected TContext Context { get; private set; }

        public virtual void SetupContext(TContext context) => Context = context;
        public virtual void SetVisible(bool visible) => gameObject.SetActive(visible);

        public abstract void UpdateContent(TItemData itemData);
        public abstract void UpdatePosition(float position);

        /// <summary>Places the cell at once, with no transition.</summary>
        public virtual void Flash(float position) => UpdatePosition(position);
    }

    /// <summary>
    /// Shows a window of the items: cells are made from <see cref="CellPrefab"/> as needed and
    /// reused. At scroll position p, the item with index i sits at
    /// 0.5 + (i - p) * cellInterval across the view (0 and 1 are its edges).
    /// </summary>
    public abstract class FancyScrollView<TItemData, TContext> : MonoBehaviour where TContext : class, new()
    {
        [SerializeField, Range(1e-2f, 1f)] protected float cellInterval = 0.2f;
        [SerializeField, Range(0f, 1f)] protected float scrollOffset = 0.5f;
        [SerializeField] protected bool loop = false;
        [SerializeField] protected Transform cellContainer = default;

        private readonly List<FancyScrollViewCell<TItemData, TContext>> pool = new List<FancyScrollViewCell<TItemData, TContext>>();
        private float currentPosition;

        protected abstract GameObject CellPrefab { get; }
        protected IList<TItemData> ItemsSource { get; set; } = new List<TItemData>();
        protected TContext Context { get; } = new TContext();
        protected IList<FancyScrollViewCell<TItemData, TContext>> Pool => pool;

        protected virtual void UpdateContents(IList<TItemData> itemsSource)
        {
            ItemsSource = itemsSource;
            Refresh();
        }

        /// <summary>Fills every cell again at the current position.</summary>
        protected virtual void Refresh() => Place(currentPosition, true);

        protected virtual void UpdatePosition(float position) => Place(position, false);

        protected void RemoveCellFromPool(int index)
        {
            if (index < 0 || index >= pool.Count) return;
            var cell = pool[index];
            pool.RemoveAt(index);
            if (cell != null) Destroy(cell.gameObject);
        }

        private void Place(float position, bool forceRefresh)
        {
            currentPosition = position;
            float p = position - scrollOffset / cellInterval;
            int firstIndex = Mathf.CeilToInt(p);
            float firstPosition = (Mathf.Ceil(p) - p) * cellInterval;
            int needed = Mathf.CeilToInt((1f - firstPosition) / cellInterval);
            // A missing prefab, or one without the cell component, just leaves the pool short
            // here, and a missing container falls back to this object; FancyScrollView throws
            // MissingComponentException for the missing component.
            while (pool.Count < needed && CellPrefab != null)
            {
                var cell = Instantiate(CellPrefab, cellContainer != null ? cellContainer : transform).GetComponent<FancyScrollViewCell<TItemData, TContext>>();
                if (cell == null) break;
                cell.SetupContext(Context);
                cell.SetVisible(false);
                pool.Add(cell);
            }
            int count = ItemsSource?.Count ?? 0;
            for (int i = 0; i < pool.Count; i++)
            {
                // Cell i always takes item firstIndex + i, so every visible cell is refilled when
                // firstIndex moves by one; FancyScrollView picks the cell by item index modulo the
                // pool size, so an item keeps its cell.
                var cell = pool[i];
                if (cell == null) continue;
                int index = firstIndex + i;
                float cellPosition = firstPosition + i * cellInterval;
                if (loop && count > 0) index = ((index % count) + count) % count;
                if (index < 0 || index >= count || cellPosition > 1f)
                {
                    cell.SetVisible(false);
                    continue;
                }
                if (forceRefresh || cell.Index != index || !cell.IsVisible)
                {
                    cell.Index = index;
                    cell.SetVisible(true);
                    cell.UpdateContent(ItemsSource[index]);
                }
                cell.UpdatePosition(cellPosition);
            }
        }
    }

    /// <summary>
    /// Holds the scroll position (in items) and animates it toward a chosen index over frames,
    /// reporting each new position and the item it settles on.
    /// </summary>
    public class Scroller : MonoBehaviour
    {
        private int totalCount;
        private float currentPosition;
        private Action<float> onValueChanged;
        private Action<int> onSelectionChanged;

        private bool animating;
        private float startPosition;
        private float endPosition;
        private float duration;
        private float elapsed;
        private EasingFunction easing;
        private Action onComplete;

        public float Position => currentPosition;

        public void OnValueChanged(Action<float> callback) => onValueChanged = callback;
        public void OnSelectionChanged(Action<int> callback) => onSelectionChanged = callback;
        public void SetTotalCount(int count) => totalCount = count;

        public void SetCurrentScrollPosition(float position)
        {
            animating = false;
            UpdatePosition(position);
        }

        /// <summary>
        /// Only whole indices, clamped to the item range, are taken here; FancyScrollView's
        /// Scroller takes a float position.
        /// </summary>
        public void ScrollTo(int index, float duration, Ease easing = Ease.OutCubic, Action onComplete = null)
        {
            if (totalCount > 0) index = Mathf.Clamp(index, 0, totalCount - 1);
            onSelectionChanged?.Invoke(index);
            if (duration <= 0f)
            {
                animating = false;
                UpdatePosition(index);
                onComplete?.Invoke();
                return;
            }
            startPosition = currentPosition;
            endPosition = index;
            this.duration = duration;
            elapsed = 0f;
            this.easing = Easing.Get(easing);
            this.onComplete = onComplete;
            animating = true;
        }

        /// <summary>
        /// Only ScrollTo moves the position here: there is no dragging, inertia or snapping, which
        /// FancyScrollView's Scroller handles.
        /// </summary>
        private void Update()
        {
            if (!animating) return;
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            UpdatePosition(Mathf.LerpUnclamped(startPosition, endPosition, easing(t)));
            if (t >= 1f)
            {
                animating = false;
                var done = onComplete;
                onComplete = null;
                done?.Invoke();
            }
        }

        private void UpdatePosition(float position)
        {
            currentPosition = position;
            onValueChanged?.Invoke(position);
        }
    }
}
