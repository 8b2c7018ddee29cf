/*
 * Polls a sphere each physics step and raises FoundNewTargetEvent when the hit differs from the
 * cached one and carries a CompHumanTarget. HasTarget reports whether a target is cached.
 */
using System;
using UnityEngine;

namespace Undying
{
    public class TargetDetector : MonoBehaviour
    {
        public GameObject Target
        {
            get
            {
                if (result[0] != null)
                {
                    return result[0].gameObject;
                }

                return null;
            }
        }

        public event Action<GameObject> FoundNewTargetEvent;

        [SerializeField] private LayerMask targetLayer;
        [SerializeField] private float radius;

        /// <summary>
        /// A single slot, so each query sees at most one collider.
        /// </summary>
        private Collider[] result = new Collider[1];
        private GameObject cache;

        void FixedUpdate()
        {
            var hitCount = Physics.OverlapSphereNonAlloc(transform.position, radius, result, targetLayer);
            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    // A hit without CompHumanTarget leaves the cache unchanged, so the previous
                    // target stays reported.
                    if (result[i].gameObject != cache)
                    {
                        if (result[i].GetComponent<CompHumanTarget>() != null)
                        {
                            cache = result[i].gameObject;
                            FoundNewTargetEvent?.Invoke(cache);
                        }
                    }
                }
            }
            else
            {
                // Clearing slot 0 makes Target return null once nothing overlaps.
                result[0] = null;
                // Clear found target
                if (cache != null)
                {
                    cache = null;
                }
            }
        }

        public bool HasTarget()
        {
            return cache != null;
        }
    }
}
