// Stand-in for the engine's smaller services: resources, async operations, culling groups, colour and frustum utilities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        // Every object the engine holds: here the game objects and their components that exist.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var all = StandIn.Engine.Objects.ToArray().Where(g => !g.destroyed).SelectMany(g => new Object[] { g }.Concat(g.components));
            var found = all.Where(type.IsInstanceOfType).ToArray();
            var typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed as Object[] ?? found;
        }

        // Nothing is loaded from disk here: the operation completes on the next frame.
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.CompleteAfterFrames(1);
    }

    // An operation that completes after a number of the engine's frames.
    public partial class AsyncOperation : YieldInstruction
    {
        int framesLeft;

        public bool isDone { get; private set; }
        /// <summary>
        /// Progress here is only 0 or 1, whereas the engine reports values in between and holds a
        /// scene load at 0.9 while allowSceneActivation is false.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;

        internal Action onDone;

        internal static AsyncOperation CompleteAfterFrames(int frames, Action onDone = null)
        {
            var op = new AsyncOperation();
            op.Start(onDone, frames);
            return op;
        }

        internal void Start(Action onDone, int frames = 1)
        {
            framesLeft = frames;
            this.onDone = onDone;
            StandIn.Engine.OnFrame += Tick;
        }

        void Tick()
        {
            if (--framesLeft > 0 || !allowSceneActivation) return;
            StandIn.Engine.OnFrame -= Tick;
            onDone?.Invoke();
            isDone = true;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // Sorts bounding spheres into distance bands around a reference point each frame and reports the changes.
    public partial class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        static readonly List<CullingGroup> groups = new List<CullingGroup>();

        static CullingGroup() => StandIn.Engine.OnFrame += () =>
        {
            foreach (var g in groups.ToArray()) g.Update();
        };

        BoundingSphere[] spheres = Array.Empty<BoundingSphere>();
        int count;
        float[] distances = Array.Empty<float>();
        int[] bands = Array.Empty<int>();
        Transform referenceTransform;
        Vector3 referencePoint;

        public CullingGroup() => groups.Add(this);

        internal static void ResetState() => groups.Clear();

        /// <summary>
        /// targetCamera is stored but never read here, so only distance bands are tracked, whereas
        /// the engine's culling group also reports each sphere's visibility to this camera.
        /// </summary>
        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged { get; set; }

        public void SetBoundingDistances(float[] distances) => this.distances = (float[])distances.Clone();

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array;
            if (bands.Length < array.Length)
            {
                var old = bands.Length;
                Array.Resize(ref bands, array.Length);
                for (var i = old; i < bands.Length; i++) bands[i] = -1;
            }
        }

        public void SetBoundingSphereCount(int count) => this.count = Math.Min(count, spheres.Length);

        public void SetDistanceReferencePoint(Transform transform) => referenceTransform = transform;

        public void SetDistanceReferencePoint(Vector3 point)
        {
            referenceTransform = null;
            referencePoint = point;
        }

        public int GetDistance(int index) => bands[index] < 0 ? Band(index) : bands[index];

        // Moves the last sphere into the erased one's place, as the engine does.
        public void EraseSwapBack(int index)
        {
            if (count == 0) return;
            count--;
            spheres[index] = spheres[count];
            bands[index] = bands[count];
        }

        int Band(int i)
        {
            var reference = referenceTransform != null ? referenceTransform.position : referencePoint;
            var d = Mathf.Max(0f, Vector3.Distance(reference, spheres[i].position) - spheres[i].radius);
            var b = 0;
            while (b < distances.Length && d >= distances[b]) b++;
            return b;
        }

        void Update()
        {
            for (var i = 0; i < count; i++)
            {
                var now = Band(i);
                var before = bands[i] < 0 ? distances.Length : bands[i];
                bands[i] = now;
                if (now != before) onStateChanged?.Invoke(new CullingGroupEvent { index = i, currentDistance = now, previousDistance = before });
            }
        }

        public void Dispose() => groups.Remove(this);
    }

    public partial struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public int currentDistance { get; internal set; }
        public int previousDistance { get; internal set; }
    }

    public static partial class ColorUtility
    {
        // Reads #RGB, #RGBA, #RRGGBB and #RRGGBBAA, and the engine's colour names.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.black;
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (!htmlString.StartsWith("#"))
            {
                var named = htmlString.ToLowerInvariant() switch
                {
                    "red" => Color.red, "cyan" => Color.cyan, "blue" => Color.blue, "darkblue" => new Color(0f, 0f, 0.627f),
                    "lightblue" => new Color(0.678f, 0.847f, 0.902f), "purple" => new Color(0.502f, 0f, 0.502f), "yellow" => new Color(1f, 1f, 0f),
                    "lime" => Color.green, "fuchsia" => Color.magenta, "magenta" => Color.magenta, "white" => Color.white,
                    "silver" => new Color(0.753f, 0.753f, 0.753f), "grey" => new Color(0.502f, 0.502f, 0.502f), "gray" => new Color(0.502f, 0.502f, 0.502f),
                    "black" => Color.black, "orange" => new Color(1f, 0.647f, 0f), "brown" => new Color(0.647f, 0.165f, 0.165f),
                    "maroon" => new Color(0.502f, 0f, 0f), "green" => new Color(0f, 0.502f, 0f), "olive" => new Color(0.502f, 0.502f, 0f),
                    "navy" => new Color(0f, 0f, 0.502f), "teal" => new Color(0f, 0.502f, 0.502f), "aqua" => Color.cyan,
                    _ => (Color?)null
                };
                if (named == null) return false;
                color = named.Value;
                return true;
            }
            var hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    public static partial class GeometryUtility
    {
        // The six planes of the camera's view (left, right, bottom, top, near, far), normals pointing inward.
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Vector3 P(float x, float y, float z) => camera.ViewportToWorldPoint(new Vector3(x, y, z));
            Vector3 n00 = P(0, 0, n), n10 = P(1, 0, n), n01 = P(0, 1, n), n11 = P(1, 1, n);
            Vector3 f00 = P(0, 0, f), f10 = P(1, 0, f), f01 = P(0, 1, f), f11 = P(1, 1, f);
            var inside = P(0.5f, 0.5f, (n + f) * 0.5f);
            Plane Make(Vector3 a, Vector3 b, Vector3 c)
            {
                var normal = Vector3.Cross(b - a, c - a).normalized;
                var p = new Plane(normal, a);
                return p.GetDistanceToPoint(inside) >= 0f ? p : new Plane(-normal, a);
            }
            planes[0] = Make(n00, n01, f00);
            planes[1] = Make(n10, f10, n11);
            planes[2] = Make(n00, f00, n10);
            planes[3] = Make(n01, n11, f01);
            planes[4] = Make(n00, n10, n01);
            planes[5] = Make(f00, f01, f10);
        }
    }
}
