using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    /// <summary>
    /// Wraps the character's navigation agent: AI actions steer through the native agent and may
    /// turn obstacle avoidance off while they move to an exact anchor.
    /// </summary>
    public class ObstacleAvoidanceAgent : MonoBehaviour
    {
        [SerializeField]
        private NavMeshAgent nativeAgent;

        [SerializeField]
        private float defaultSpeed = 3.5f;

        public NavMeshAgent NativeAgent
        {
            get
            {
                if (nativeAgent == null)
                {
                    nativeAgent = GetComponent<NavMeshAgent>();
                }
                return nativeAgent;
            }
        }

        public bool ObstacleAvoidanceEnable { get; set; } = true;

        public float TargetSpeed
        {
            get => NativeAgent.speed;
            set => NativeAgent.speed = value;
        }

        public Vector3 Velocity => NativeAgent.enabled ? NativeAgent.velocity : Vector3.zero;

        public void UseDefaultSpeed()
        {
            NativeAgent.speed = defaultSpeed;
        }

        public bool SetDestination(Vector3 destination)
        {
            return NativeAgent.enabled && NativeAgent.SetDestination(destination);
        }

        /// <summary>
        /// The distance left along the path, or the straight distance while the path is pending.
        /// </summary>
        public float GetRemainDistance()
        {
            if (NativeAgent.pathPending)
            {
                return Vector3.Distance(transform.position, NativeAgent.destination);
            }
            return NativeAgent.remainingDistance;
        }

        public void StopMove()
        {
            if (NativeAgent.enabled)
            {
                NativeAgent.ResetPath();
            }
            ObstacleAvoidanceEnable = true;
        }
    }
}
