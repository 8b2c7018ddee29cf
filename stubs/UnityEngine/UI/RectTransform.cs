// Stand-in for UnityEngine.RectTransform: a Transform with anchors, pivot and size; the rectangle computed simply.
using System.Linq;

namespace UnityEngine
{
    public partial class Transform
    {
        // Hands this transform's place in the tree and its local values to another (a RectTransform taking over).
        internal void MoveTo(Transform other)
        {
            other.CopyLocal(this);
            if (parent_ != null)
            {
                var i = parent_.children.IndexOf(this);
                parent_.children[i] = other;
                other.parent_ = parent_;
                parent_ = null;
            }
            foreach (var c in children) c.parent_ = other;
            other.children.AddRange(children);
            children.Clear();
        }
    }

    public partial class RectTransform : Transform
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // Unity measures this from the anchors' reference point, so it equals localPosition
            // only when that point is the parent's pivot; this stub always uses localPosition.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        // The size of the parent's rectangle, or none at the root.
        Vector2 ParentSize => parent is RectTransform p ? p.Size : Vector2.zero;

        internal Vector2 Size
        {
            get
            {
                var ps = ParentSize;
                return sizeDelta + new Vector2((anchorMax.x - anchorMin.x) * ps.x, (anchorMax.y - anchorMin.y) * ps.y);
            }
        }

        // The rectangle in local space, around the pivot.
        public Rect rect
        {
            get
            {
                var s = Size;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize;
            var d = sizeDelta;
            if (axis == Axis.Horizontal) d.x = size - (anchorMax.x - anchorMin.x) * ps.x;
            else d.y = size - (anchorMax.y - anchorMin.y) * ps.y;
            sizeDelta = d;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var axis = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
            var end = edge == Edge.Top || edge == Edge.Right;
            var a = end ? 1f : 0f;
            var min = anchorMin;
            var max = anchorMax;
            var d = sizeDelta;
            var pos = anchoredPosition;
            min[axis] = a;
            max[axis] = a;
            d[axis] = size;
            pos[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
            anchorMin = min;
            anchorMax = max;
            sizeDelta = d;
            anchoredPosition = pos;
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var s = Size;
            var x0 = -pivot.x * s.x;
            var y0 = -pivot.y * s.y;
            corners[0] = TransformPoint(new Vector3(x0, y0, 0f));
            corners[1] = TransformPoint(new Vector3(x0, y0 + s.y, 0f));
            corners[2] = TransformPoint(new Vector3(x0 + s.x, y0 + s.y, 0f));
            corners[3] = TransformPoint(new Vector3(x0 + s.x, y0, 0f));
        }

        // Makes the game object's transform a RectTransform, as a UI component's object has.
        internal static RectTransform Ensure(GameObject go)
        {
            // Unity swaps in the RectTransform when the UI component is added, but here it happens
            // only when one of these calls first asks for it, so the object keeps a plain
            // Transform until then.
            if (go.transform is RectTransform rt) return rt;
            var old = go.transform;
            rt = go.components.OfType<RectTransform>().FirstOrDefault();
            if (rt == null)
            {
                rt = new RectTransform();
                rt.gameObject_ = go;
            }
            else
            {
                go.components.Remove(rt);
            }
            go.components[0] = rt;
            old.MoveTo(rt);
            return rt;
        }
    }
}
