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

        public float TargetSpeed => NativeAgent.speed;

        public Vector3 Velocity => NativeAgent.enabled ? NativeAgent.velocity : Vector3.zero;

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
