using System;
using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// Searches around characters on the physics layers named here (set at start-up): the last
    /// search's finds are kept for GetResults; nearest and farthest picks over transforms.
    /// </summary>
    public static class AIHelper
    {
        public static string LayerPlayer = "Character";
        public static string LayerInteraction = "Interact";
        public static string LayerEnemy = "Enemy";
        public static string LayerSearchTarget = "HumanTarget";

        private static readonly List<Transform> _results = new List<Transform>();

        /// <summary>
        /// The finds of the last search.
        /// </summary>
        public static List<Transform> GetResults()
        {
            return _results;
        }

        /// <summary>
        /// Finds the enemies within range of the object that pass the filter; true when any.
        /// </summary>
        public static bool FindEnemyCondition(GameObject self, float range, Func<Collider, bool> filter)
        {
            return Find(self, range, LayerMask.GetMask(LayerEnemy), filter);
        }

        /// <summary>
        /// Finds everything within range of the object that passes the filter; true when any.
        /// </summary>
        public static bool FindAllTargetCondition(GameObject self, float range, Func<Collider, bool> filter)
        {
            return Find(self, range, ~0, filter);
        }

        private static bool Find(GameObject self, float range, int layerMask, Func<Collider, bool> filter)
        {
            _results.Clear();
            var center = self.transform.position;
            foreach (var collider in Physics.OverlapSphere(center, range, layerMask))
            {
                if (collider == null || collider.transform.IsChildOf(self.transform))
                {
                    continue;
                }

                if (filter != null && !filter(collider))
                {
                    continue;
                }

                if (!_results.Contains(collider.transform))
                {
                    _results.Add(collider.transform);
                }
            }

            _results.Sort((a, b) => (a.position - center).sqrMagnitude.CompareTo((b.position - center).sqrMagnitude));
            return _results.Count > 0;
        }

        public static Transform GetClosest(Transform from, List<Transform> targets)
        {
            return GetClosest(from.position, targets, out _);
        }

        public static Transform GetClosest(Vector3 from, List<Transform> targets)
        {
            return GetClosest(from, targets, out _);
        }

        public static Transform GetClosest(Vector3 from, List<Transform> targets, out float distance)
        {
            Transform closest = null;
            distance = float.MaxValue;
            foreach (var target in targets)
            {
                if (target == null)
                {
                    continue;
                }

                float d = Vector3.Distance(from, target.position);
                if (d < distance)
                {
                    distance = d;
                    closest = target;
                }
            }

            return closest;
        }

        public static Transform GetFarthest(Transform from, List<Transform> targets)
        {
            Transform farthest = null;
            float distance = -1f;
            foreach (var target in targets)
            {
                if (target == null)
                {
                    continue;
                }

                float d = Vector3.Distance(from.position, target.position);
                if (d > distance)
                {
                    distance = d;
                    farthest = target;
                }
            }

            return farthest;
        }

        /// <summary>
        /// Orders the hits from the nearest to the origin.
        /// </summary>
        public static void SortByDistance(Vector3 origin, List<RaycastHit> hits)
        {
            hits.Sort((a, b) => (a.point - origin).sqrMagnitude.CompareTo((b.point - origin).sqrMagnitude));
        }
    }
}
