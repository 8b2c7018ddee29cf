using UnityEngine;

namespace SF
{
    /// <summary>
    /// Quadratic Bezier curve walked from start to end: GetDelta advances the walk by a part of
    /// the curve and gives the move it makes.
    /// </summary>
    public class SBezier2Info
    {
        public Vector3 start;
        public Vector3 control;
        public Vector3 end;
        public float t;

        public Vector3 GetPoint(float time)
        {
            float u = 1f - time;
            return u * u * start + 2f * u * time * control + time * time * end;
        }

        public Vector3 GetDelta(float delta)
        {
            var previous = GetPoint(t);
            t = Mathf.Clamp01(t + delta);
            return GetPoint(t) - previous;
        }
    }

    public static class SBezierUtils
    {
        public static SBezier2Info CreateBezier2(Vector3 start, Vector3 control, Vector3 end)
        {
            return new SBezier2Info { start = start, control = control, end = end };
        }
    }
}
