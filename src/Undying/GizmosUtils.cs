using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Draws flat shapes on the ground plane (XZ) with gizmo lines.
    /// </summary>
    public static class GizmosUtils
    {
        private const int Segments = 32;

        public static void DrawCircle(Vector3 center, float radius, Color color)
        {
            DrawArc(center, Vector3.forward, radius, 360f, color);
        }

        /// <summary>
        /// A pie slice of the given angle in degrees, centred on forward, closed by its two edges.
        /// </summary>
        public static void DrawSector(Vector3 center, Vector3 forward, float radius, float angle, Color color)
        {
            var oldColor = Gizmos.color;
            Gizmos.color = color;
            Gizmos.DrawLine(center, center + Rotate(forward, -angle * 0.5f) * radius);
            Gizmos.DrawLine(center, center + Rotate(forward, angle * 0.5f) * radius);
            Gizmos.color = oldColor;
            DrawArc(center, forward, radius, angle, color);
        }

        private static void DrawArc(Vector3 center, Vector3 forward, float radius, float angle, Color color)
        {
            var oldColor = Gizmos.color;
            Gizmos.color = color;
            var previous = center + Rotate(forward, -angle * 0.5f) * radius;
            for (int i = 1; i <= Segments; i++)
            {
                var next = center + Rotate(forward, -angle * 0.5f + angle * i / Segments) * radius;
                Gizmos.DrawLine(previous, next);
                previous = next;
            }
            Gizmos.color = oldColor;
        }

        /// <summary>
        /// The direction flattened onto XZ and turned about the up axis by degrees.
        /// </summary>
        private static Vector3 Rotate(Vector3 direction, float degrees)
        {
            var flat = new Vector3(direction.x, 0f, direction.z).normalized;
            var rad = degrees * Mathf.Deg2Rad;
            var cos = Mathf.Cos(rad);
            var sin = Mathf.Sin(rad);
            return new Vector3(flat.x * cos + flat.z * sin, 0f, -flat.x * sin + flat.z * cos);
        }
    }
}
