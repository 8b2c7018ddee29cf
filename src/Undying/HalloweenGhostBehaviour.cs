/*
 * Keeps a floating ghost trailing its target at a set height. Update uses two radii on the flat XZ
 * distance. The ghost starts moving when it is farther than startMoveRadius and keeps moving until
 * it is closer than stopMoveRadius. SetFollowTarget snaps it in place behind the new target.
 */
using UnityEngine;

namespace Undying
{
    public class HalloweenGhostBehaviour:MonoBehaviour
    {
        [SerializeField]
        private Transform followTarget;

        [SerializeField]
        private float startMoveRadius = 2f;
        
        [SerializeField]
        private float stopMoveRadius = 1f;
        
        
        [SerializeField]
        private float moveSpeed = 2f;
        
        [SerializeField]
        private float height = 1.5f;
        
        /// <summary>
        /// Hysteresis flag: with the defaults 2 and 1, the ghost starts at a flat distance of 2.1,
        /// keeps moving at 1.5, and stops at 0.9.
        /// </summary>
        private bool _moving;

        private void Update()
        {
            if (followTarget == null)
            {
                return;
            }

            var followPosition = followTarget.position;
            CalculateInfo(followPosition, out var distance, out var direction);
            
            if (_moving)
            {
                if (distance < stopMoveRadius)
                {
                    _moving = false;
                    return;
                }
                // Moves toward a point height above the target, by at most moveSpeed units per
                // second, while the start and stop checks ignore height.
                transform.position = Vector3.MoveTowards(transform.position, followPosition + new Vector3(0,height,0), moveSpeed * Time.deltaTime);
                transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
            else
            {
                if (distance > startMoveRadius)
                {
                    _moving = true;
                }
            }

        }

        /// <summary>
        /// Heights are zeroed on both positions, so distance and direction are horizontal only.
        /// </summary>
        private void CalculateInfo(Vector3 targetPosition, out float distance, out Vector3 direction)
        {
            targetPosition.y = 0;
            var position = transform.position;
            position.y = 0;
            distance = Vector3.Distance(position, targetPosition);
            direction = (targetPosition - position).normalized;
        }

        /// <summary>
        /// The target must not be null, since its position is read right away. The ghost is placed
        /// one unit opposite the target's forward, raised by height, and turned to face it.
        /// </summary>
        public void SetFollowTarget(Transform target)
        {
            followTarget = target;
            var followPosition = followTarget.position;
            CalculateInfo(followPosition, out var _, out var direction);
            transform.position = followPosition + new Vector3(0,height,0) + -followTarget.forward;
            transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }
}
