using UnityEngine;

namespace Undying.Utils
{
    /// <summary>
    /// Random picks and putting things on the ground.
    /// </summary>
    public static class GameUtils
    {
        /// <summary>
        /// A random value from 0 to 1.
        /// </summary>
        public static float RandomValue => Random.value;

        /// <summary>
        /// A random whole number from min (inclusive) to max (exclusive).
        /// </summary>
        public static int RandomRange(int min, int max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// A random value between range.x and range.y.
        /// </summary>
        public static float RandomRange(Vector2 range)
        {
            return Random.Range(range.x, range.y);
        }

        /// <summary>
        /// Puts the transform on the ground below (or just above) it, raised by the offset; it
        /// stays where it is when there is no ground.
        /// </summary>
        public static void ModifyTargetOnGround(Transform target, float offset)
        {
            var origin = target.position + Vector3.up * 2f;
            if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, 20f))
            {
                target.position = hit.point + Vector3.up * offset;
            }
        }
    }
}
