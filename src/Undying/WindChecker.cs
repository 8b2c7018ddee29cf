/*
 * Each physics step, searches the colliders within a 1-unit sphere on the Default and Actor layers
 * for a Wind component. If one is found, WindVelocity is set to that wind's forward direction,
 * flattened to the horizontal plane and scaled by its speed. If none is found, WindVelocity is set
 * to zero.
 */
using UnityEngine;

namespace Undying
{
    public class WindChecker : MonoBehaviour
    {
        public Vector3 WindVelocity { get; private set; }

        private LayerMask _windCheckLayerMask;

        /// <summary>
        /// Shared by all instances and reused every step to avoid allocation; at most 16
        /// overlapping colliders are examined.
        /// </summary>
        private static readonly Collider[] TempOverlapResultArray = new Collider[16];
        // Start is called before the first frame update
        void Start()
        {
            _windCheckLayerMask = LayerMask.GetMask("Default", "Actor");
        }

        private void FixedUpdate()
        {
            var count = Physics.OverlapSphereNonAlloc(transform.position, 1f, TempOverlapResultArray, _windCheckLayerMask);
            Wind wind = null;
            for (int i = 0; i < count; i++)
            {
                if (TempOverlapResultArray[i].TryGetComponent<Wind>(out var windComp))
                {
                    wind = windComp;
                    // The first Wind found is used, and any others overlapping at the same time
                    // are ignored.
                    break;
                }
            }

            if (wind != null)
            {
                var velocity = wind.transform.forward;
                // Dropping y before normalizing keeps the full speed on the horizontal plane; e.g.
                // a forward tilted upward still gives a unit horizontal direction.
                velocity.y = 0;
                velocity.Normalize();

                WindVelocity = velocity * wind.WindSpeed;
            }
            else
            {
                WindVelocity = Vector3.zero;
            }
        }
    }
}
