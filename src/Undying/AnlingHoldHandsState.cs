/*
 * Hands the base HoldHandState the NavMeshAgent held by the serialized NavMeshAgentProxy.
 */
using UnityEngine;

namespace Undying
{
    public class AnlingHoldHandsState : HoldHandState
    {
        [SerializeField]
        private NavMeshAgentProxy navMeshAgentProxy;

        protected override UnityEngine.AI.NavMeshAgent NativeAgent => navMeshAgentProxy.Agent;
    }
}
