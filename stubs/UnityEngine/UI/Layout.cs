// Stand-in for UnityEngine.UI's layout: RectOffset, vertical and grid layout groups, ContentSizeFitter and LayoutRebuilder, laid out simply.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        protected List<RectTransform> Children
            => transform.children.Where(c => c.gameObject.activeInHierarchy).Select(c => RectTransform.Ensure(c.gameObject)).ToList();

        // Places the children from the top left corner, children's pivots taken into account.
        protected static void Place(RectTransform child, float x, float y, Vector2 size)
        {
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = size;
            child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -y - size.y * (1f - child.pivot.y));
        }

        internal abstract Vector2 Arrange();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Children keep their own sizes and stack from the top left, while Unity's group also
        /// applies child alignment, force-expand and control-size settings and the children's
        /// layout sizes, none of which exists here.
        /// </summary>
        internal override Vector2 Arrange()
        {
            float y = padding.top;
            float width = 0f;
            var first = true;
            foreach (var c in Children)
            {
                if (!first) y += spacing;
                first = false;
                var size = c.Size;
                Place(c, padding.left, y, size);
                y += size.y;
                width = Mathf.Max(width, size.x);
            }
            return new Vector2(width + padding.horizontal, y + padding.bottom);
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        internal override Vector2 Arrange()
        {
            var children = Children;
            int columns;
            var n = children.Count;
            if (constraint == Constraint.FixedColumnCount) columns = Mathf.Max(1, constraintCount);
            else if (constraint == Constraint.FixedRowCount) columns = Mathf.Max(1, Mathf.CeilToInt(n / (float)Mathf.Max(1, constraintCount)));
            else
            {
                var width = ((RectTransform)transform).Size.x - padding.horizontal + spacing.x;
                columns = Mathf.Max(1, Mathf.FloorToInt(width / (cellSize.x + spacing.x)));
            }
            for (var i = 0; i < n; i++)
            {
                var col = i % columns;
                var row = i / columns;
                Place(children[i], padding.left + col * (cellSize.x + spacing.x), padding.top + row * (cellSize.y + spacing.y), cellSize);
            }
            var rows = n == 0 ? 0 : (n + columns - 1) / columns;
            var usedColumns = Mathf.Min(n, columns);
            return new Vector2(padding.horizontal + usedColumns * cellSize.x + Mathf.Max(0, usedColumns - 1) * spacing.x,
                padding.vertical + rows * cellSize.y + Mathf.Max(0, rows - 1) * spacing.y);
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        public virtual void SetLayoutHorizontal() => Fit(0, horizontalFit);
        public virtual void SetLayoutVertical() => Fit(1, verticalFit);

        // Sizes the rectangle to what its layout group (or its text) needs.
        void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained) return;
            var rt = RectTransform.Ensure(gameObject);
            var group = GetComponent<LayoutGroup>();
            float want;
            // MinSize is fitted like PreferredSize here, while Unity's fitter uses the minimum
            // size for it and reads any layout element, not only a group or a Text.
            if (group != null && group.isActiveAndEnabled) want = group.Arrange()[axis];
            else if (GetComponent<Text>() is Text text) want = axis == 0 ? text.preferredWidth : text.preferredHeight;
            else return;
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, want);
        }
    }

    public static class LayoutRebuilder
    {
        // Lays out the subtree deepest first, then fits the sizes.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // Unity rebuilds in four passes, horizontal then vertical, computing sizes bottom-up
            // and applying them top-down; here each transform is arranged and fitted in one go,
            // deepest first.
            foreach (var t in layoutRoot.SelfAndDescendants().Reverse().ToList())
            {
                var group = t.GetComponent<LayoutGroup>();
                if (group != null && group.isActiveAndEnabled) group.Arrange();
                var fitter = t.GetComponent<ContentSizeFitter>();
                if (fitter != null && fitter.isActiveAndEnabled)
                {
                    fitter.SetLayoutHorizontal();
                    fitter.SetLayoutVertical();
                }
            }
        }
    }
}
