/*
 * Hands out a NavMeshAgent assigned in the inspector, read-only.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying {
    public class NavMeshAgentProxy : MonoBehaviour {
        [SerializeField]
        private NavMeshAgent agent;

        public NavMeshAgent Agent => agent;
    }
}
