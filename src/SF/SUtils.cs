using System.Collections.Generic;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace SF
{
    /// <summary>
    /// The framework's helpers: distances and angles on the ground plane, finding and making
    /// objects, random picks, and raising game events.
    /// </summary>
    public static class SUtils
    {
        public static float GetDistance(Vector3 a, Vector3 b)
        {
            return Vector3.Distance(a, b);
        }

        public static float GetDistance(Transform a, Transform b)
        {
            return Vector3.Distance(a.position, b.position);
        }

        /// <summary>
        /// Distance on the ground plane, heights ignored.
        /// </summary>
        public static float GetDistance_XZ(this Transform a, Transform b)
        {
            return GetDistance_XZ(a.position, b.position);
        }

        private static float GetDistance_XZ(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        public static bool CheckNearby_XZ(Vector3 a, Vector3 b, float distance)
        {
            return GetDistance_XZ(a, b) <= distance;
        }

        /// <summary>
        /// The heading from the transform to the position on the ground plane, in radians
        /// (0 along +z, growing towards +x, as a transform's yaw).
        /// </summary>
        public static float GetRadPlaneXZ(Transform from, Vector3 to)
        {
            var position = from.position;
            return Mathf.Atan2(to.x - position.x, to.z - position.z);
        }

        /// <summary>
        /// The angle in degrees brought into [0, 360).
        /// </summary>
        public static float ToDeg360(float degree)
        {
            degree %= 360f;
            return degree < 0f ? degree + 360f : degree;
        }

        /// <summary>
        /// Whether the position lies behind the target, on the side opposite its facing.
        /// </summary>
        public static bool PointBehindTarget(this Vector3 from, Transform target)
        {
            var direction = from - target.position;
            direction.y = 0f;
            return Vector3.Dot(target.forward, direction) < 0f;
        }

        /// <summary>
        /// True when the value lies within range.x and range.y.
        /// </summary>
        public static bool CheckValueInRange(float value, Vector2 range)
        {
            return value >= range.x && value <= range.y;
        }

        /// <summary>
        /// Puts count values picked at random from source, each at most once, into output.
        /// </summary>
        public static void RandomValues<T>(IList<T> source, List<T> output, int count)
        {
            output.Clear();
            var pool = new List<T>(source);
            while (output.Count < count && pool.Count > 0)
            {
                int index = Random.Range(0, pool.Count);
                output.Add(pool[index]);
                pool.RemoveAt(index);
            }
        }

        public static Transform FindTransformRecurse(this Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }

            if (root.name == name)
            {
                return root;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                var found = FindTransformRecurse(root.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The root object of the active scene with the name, or null.
        /// </summary>
        public static GameObject FindInSceneRootNode(string name)
        {
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (root.name == name)
                {
                    return root;
                }
            }

            return null;
        }

        /// <summary>
        /// An active object of the loaded scenes with the name, or null.
        /// </summary>
        public static GameObject FindSceneObject(string name)
        {
            return GameObject.Find(name);
        }

        public static GameObject InstantiatePrefab(GameObject prefab, Transform parent, bool worldPositionStays)
        {
            return Object.Instantiate(prefab, parent, worldPositionStays);
        }

        /// <summary>
        /// Makes the addressable prefab at the address and waits for it.
        /// </summary>
        public static GameObject InstantiatePrefabAsset(string address, Transform parent = null, bool worldPositionStays = true)
        {
            return Addressables.InstantiateAsync(address, parent, worldPositionStays).WaitForCompletion();
        }

        /// <summary>
        /// Makes the prefab kept at the path (a path of the game's assets, without extension).
        /// </summary>
        public static GameObject InstantiateResourcePrefab(string path, Transform parent, bool worldPositionStays)
        {
            return InstantiatePrefabAsset(path, parent, worldPositionStays);
        }

        /// <summary>
        /// Raises the game event with its arguments.
        /// </summary>
        public static void Trigger(string eventId, params object[] args)
        {
            EventService.Trigger(eventId, args);
        }
    }
}
