// Stand-in for the PathCreation add-on (namespace PathCreation): a Bezier path, its sampled vertex path and the PathCreator component, with real maths.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public enum EndOfPathInstruction
    {
        Loop,
        Reverse,
        Stop,
    }

    /// <summary>
    /// An open cubic Bezier path in local space: anchor, control, control, anchor, ... so a path
    /// with n anchors has 3n - 2 points. Each anchor has a normal angle (roll, in degrees).
    /// </summary>
    [Serializable]
    public class BezierPath
    {
        [SerializeField] private List<Vector3> points = new List<Vector3>();
        [SerializeField] private List<float> perAnchorNormalsAngle = new List<float>();

        internal int Version { get; private set; }

        /// <summary>Makes a path through the given anchors, control points a third of the way between them.</summary>
        public BezierPath(IEnumerable<Vector3> anchors)
        {
            var list = new List<Vector3>(anchors);
            if (list.Count < 2) throw new ArgumentException("A path needs at least two anchors.");
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    points.Add(Vector3.Lerp(list[i - 1], list[i], 1f / 3f));
                    points.Add(Vector3.Lerp(list[i - 1], list[i], 2f / 3f));
                }
                points.Add(list[i]);
                perAnchorNormalsAngle.Add(0f);
            }
        }

        public int NumPoints => points.Count;
        public int NumAnchorPoints => (points.Count + 2) / 3;
        public int NumSegments => NumAnchorPoints - 1;

        public Vector3 GetPoint(int i) => points[i];

        public void SetPoint(int i, Vector3 point, bool suppressPathModifiedEvent = false)
        {
            points[i] = point;
            Version++;
        }

        public float GetAnchorNormalAngle(int anchorIndex) => anchorIndex < perAnchorNormalsAngle.Count ? perAnchorNormalsAngle[anchorIndex] : 0f;

        public void SetAnchorNormalAngle(int anchorIndex, float angle)
        {
            while (perAnchorNormalsAngle.Count < NumAnchorPoints) perAnchorNormalsAngle.Add(0f);
            perAnchorNormalsAngle[anchorIndex] = angle;
            Version++;
        }

        internal Vector3 Evaluate(int segment, float t)
        {
            Vector3 a = points[segment * 3], b = points[segment * 3 + 1], c = points[segment * 3 + 2], d = points[segment * 3 + 3];
            float u = 1f - t;
            return a * (u * u * u) + b * (3f * u * u * t) + c * (3f * u * t * t) + d * (t * t * t);
        }
    }

    /// <summary>
    /// The Bezier path sampled into world-space vertices, with the distance along the path at
    /// each vertex; positions and rotations between vertices are interpolated.
    /// </summary>
    public class VertexPath
    {
        private const int SamplesPerSegment = 24;

        private readonly Vector3[] localPoints;
        private readonly float[] angles;
        private readonly float[] cumulativeLength;
        private readonly Transform transform;

        public float length { get; }
        public int NumPoints => localPoints.Length;

        public VertexPath(BezierPath bezierPath, Transform transform)
        {
            this.transform = transform;
            var pts = new List<Vector3>();
            var ang = new List<float>();
            for (int s = 0; s < bezierPath.NumSegments; s++)
            {
                float a0 = bezierPath.GetAnchorNormalAngle(s), a1 = bezierPath.GetAnchorNormalAngle(s + 1);
                for (int k = s == 0 ? 0 : 1; k <= SamplesPerSegment; k++)
                {
                    float t = k / (float)SamplesPerSegment;
                    pts.Add(bezierPath.Evaluate(s, t));
                    ang.Add(Mathf.Lerp(a0, a1, t));
                }
            }
            localPoints = pts.ToArray();
            angles = ang.ToArray();
            cumulativeLength = new float[localPoints.Length];
            for (int i = 1; i < localPoints.Length; i++)
                cumulativeLength[i] = cumulativeLength[i - 1] + Vector3.Distance(GetPoint(i - 1), GetPoint(i));
            length = cumulativeLength[cumulativeLength.Length - 1];
        }

        public Vector3 GetPoint(int index) => transform == null ? localPoints[index] : transform.TransformPoint(localPoints[index]);

        public Vector3 GetPointAtDistance(float dst, EndOfPathInstruction end = EndOfPathInstruction.Loop)
            => GetPointAtTime(length > 0f ? dst / length : 0f, end);

        public Quaternion GetRotationAtDistance(float dst, EndOfPathInstruction end = EndOfPathInstruction.Loop)
            => GetRotation(length > 0f ? dst / length : 0f, end);

        public Vector3 GetDirectionAtDistance(float dst, EndOfPathInstruction end = EndOfPathInstruction.Loop)
        {
            Locate(length > 0f ? dst / length : 0f, end, out int i, out _);
            return (GetPoint(i + 1) - GetPoint(i)).normalized;
        }

        /// <summary>The distance along the path of the path's point nearest to the given world point.</summary>
        public float GetClosestDistanceAlongPath(Vector3 worldPoint)
        {
            float best = float.MaxValue, bestDistance = 0f;
            for (int i = 0; i < localPoints.Length - 1; i++)
            {
                Vector3 a = GetPoint(i), b = GetPoint(i + 1), ab = b - a;
                float sq = ab.sqrMagnitude;
                float f = sq > 0f ? Mathf.Clamp01(Vector3.Dot(worldPoint - a, ab) / sq) : 0f;
                float d = (a + ab * f - worldPoint).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    bestDistance = Mathf.Lerp(cumulativeLength[i], cumulativeLength[i + 1], f);
                }
            }
            return bestDistance;
        }

        public Vector3 GetPointAtTime(float t, EndOfPathInstruction end = EndOfPathInstruction.Loop)
        {
            Locate(t, end, out int i, out float f);
            return Vector3.Lerp(GetPoint(i), GetPoint(i + 1), f);
        }

        public Quaternion GetRotation(float t, EndOfPathInstruction end = EndOfPathInstruction.Loop)
        {
            Locate(t, end, out int i, out float f);
            Vector3 direction = (GetPoint(i + 1) - GetPoint(i)).normalized;
            if (direction == Vector3.zero) direction = Vector3.forward;
            float roll = Mathf.Lerp(angles[i], angles[i + 1], f);
            return Quaternion.AngleAxis(roll, direction) * Quaternion.LookRotation(direction, Vector3.up);
        }

        /// <summary>Finds the vertex before time t (0..1 along the length) and the fraction to the next one.</summary>
        private void Locate(float t, EndOfPathInstruction end, out int index, out float fraction)
        {
            switch (end)
            {
                case EndOfPathInstruction.Loop:
                    t -= Mathf.Floor(t);
                    break;
                case EndOfPathInstruction.Reverse:
                    t = Mathf.PingPong(t, 1f);
                    break;
                default:
                    t = Mathf.Clamp01(t);
                    break;
            }
            float dst = t * length;
            int lo = 0, hi = cumulativeLength.Length - 2;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (cumulativeLength[mid] <= dst) lo = mid; else hi = mid - 1;
            }
            index = Math.Max(0, lo);
            float segment = cumulativeLength[index + 1] - cumulativeLength[index];
            fraction = segment > 0f ? Mathf.Clamp01((dst - cumulativeLength[index]) / segment) : 0f;
        }
    }

    /// <summary>Holds a Bezier path; <see cref="path"/> is its vertex path in this object's space, rebuilt when the path or the transform changes.</summary>
    public class PathCreator : MonoBehaviour
    {
        [SerializeField] private BezierPath _bezierPath;

        private VertexPath vertexPath;
        private int builtVersion = -1;
        private BezierPath builtFrom;
        private Vector3 builtPosition;
        private Quaternion builtRotation;

        public BezierPath bezierPath
        {
            get => _bezierPath;
            set => _bezierPath = value;
        }

        public VertexPath path
        {
            get
            {
                if (_bezierPath == null) return null;
                if (vertexPath == null || builtFrom != _bezierPath || builtVersion != _bezierPath.Version ||
                    builtPosition != transform.position || builtRotation != transform.rotation)
                {
                    vertexPath = new VertexPath(_bezierPath, transform);
                    builtFrom = _bezierPath;
                    builtVersion = _bezierPath.Version;
                    builtPosition = transform.position;
                    builtRotation = transform.rotation;
                }
                return vertexPath;
            }
        }
    }
}
