/*
 * Editor helper for a FollowAction on the same object. Each frame it caches the action's distance
 * reading, and in the scene view it can draw the follow target as a blue sphere with a line from
 * this object.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class FollowActionDebugger : MonoBehaviour
    {
        [SerializeField]
        private bool drawStopFollowRange;
        [SerializeField]
        private bool drawTargetPos;

        private float _currentDistance;

        private FollowAction _followAction;
        
        // Start is called before the first frame update
        void Start()
        {
            _followAction = GetComponent<FollowAction>();
        }

        // Update is called once per frame
        void Update()
        {
            _currentDistance = _followAction.GetDirectionalDistance();
        }

        private void OnDrawGizmos()
        {
            // In edit mode Start has not run, so the reference may still be unset.
            if (_followAction == null)
            {
                return;
            }

            if (drawTargetPos)
            {
                Gizmos.color = Color.blue;
                Vector3 pos = _followAction.GetFollowPosition();
                Gizmos.DrawSphere(pos, 0.1f);
                Gizmos.DrawLine(transform.position, pos);
            }
        }
    }
}
