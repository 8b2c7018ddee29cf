/*
 * Finds components of type T on colliders inside a sphere, then narrows them down with caller
 * filters and a line-of-sight ray. SearchNonAlloc gathers overlaps into a static 32-slot collider
 * buffer and keeps the colliders that carry a T. It then runs each registered filter in
 * registration order, runs RayCastFilter last, and copies the survivors into the caller's array.
 * The center, radius and layer mask are read on each search, so the setters must be called before
 * searching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    public class ActorSearcher<T>
    {
        public ActorSearcher(LayerMask layerMask, Vector3 center, float radius)
        {
            SetLayerMask(layerMask);
            SetCenterAndRadius(center, radius);
        }

        public void SetLayerMask(LayerMask layerMask)
        {
            _layerMask = layerMask;
        }

        public void SetCenterAndRadius(Vector3 center, float radius)
        {
            _center = center;
            _radius = radius;
        }

        public void RegisterFilter(Func<Collider, T, bool> filter)
        {
            _filters.Add(filter);
        }

        /// <summary>
        /// Returns how many targets passed every filter, which can exceed results.Length. Only the
        /// first Min(results.Length, count) slots are written, and the rest keep their old values.
        /// For example, 5 survivors with a 3-slot array writes 3 slots and returns 5.
        /// </summary>
        public int SearchNonAlloc(T[] results)
        {
            _availableTargets.Clear();

            // The static buffer holds 32 colliders, so overlaps beyond 32 are not seen. Static
            // fields of a generic class are shared by every searcher with the same T.
            var hitCount = Physics.OverlapSphereNonAlloc(_center, _radius, TempCollider, _layerMask);
            if (hitCount <= 0)
            {
                return 0;
            }

            for (var i = 0; i < hitCount; i++)
            {
                var col = TempCollider[i];

                if (col.TryGetComponent(out T value))
                {
                    _availableTargets.Add((col, value));
                }
            }

            foreach (var filter in _filters)
            {
                FilterOut(filter);
            }

            FilterOut(RayCastFilter);

            {
                var copyCount = Mathf.Min(results.Length, _availableTargets.Count);
                for (var i = 0; i < copyCount; i++)
                {
                    results[i] = _availableTargets[i].Item2;
                }
            }

            return _availableTargets.Count;
        }

        private void FilterOut(Func<Collider, T, bool> condition)
        {
            // Walks backwards so that RemoveAt never shifts an unvisited entry into the index just
            // checked.
            for (var i = _availableTargets.Count - 1; i >= 0; i--)
            {
                var (c, target) = _availableTargets[i];
                if (!condition(c, target))
                {
                    _availableTargets.RemoveAt(i);
                }
            }
        }

        private bool RayCastFilter(Collider c, T target)
        {
            var pos = c.transform.position;

            // The ray starts 0.1 above the center and runs the full distance to the collider's
            // transform position.
            var ray = new Ray
            {
                origin = _center + new Vector3(0, 0.1f, 0),
            };

            var direction = pos - _center;
            var distance = direction.magnitude;
            ray.direction = direction / distance;

            // Any hit tagged with neither see-through tag counts as a wall and rejects the target.
            // A ray with no hits keeps it.
            var ray_hit_count = Physics.RaycastNonAlloc(ray, TempRaycastHit, distance, 4096);
            if (ray_hit_count > 0)
            {
                var hitWall = false;
                for (var idx = 0; idx < ray_hit_count; idx++)
                {
                    if (TempRaycastHit[idx].transform == null)
                    {
                        continue;
                    }

                    //视线穿透墙
                    if (TempRaycastHit[idx].transform.CompareTag("SeeThroughWall"))
                    {
                        continue;
                    }

                    //装饰物玻璃墙
                    if (TempRaycastHit[idx].transform.CompareTag("InteractSeeThroughWall"))
                    {
                        continue;
                    }
                    hitWall = true;
                    break;
                }

                return !hitWall;
            }

            return true;
        }

        private static readonly Collider[] TempCollider = new Collider[32];
        private static readonly RaycastHit[] TempRaycastHit = new RaycastHit[32];


        #region Cache

        private LayerMask _layerMask;
        private Vector3 _center;
        private float _radius;
        private readonly List<(Collider, T)> _availableTargets = new List<(Collider, T)>();
        List<Func<Collider, T, bool>> _filters = new List<Func<Collider, T, bool>>();

        #endregion
    }
}
