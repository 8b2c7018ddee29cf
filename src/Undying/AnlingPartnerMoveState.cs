/*
 * Points the base MoveState at the NavMeshAgent of the serialized NavMeshAgentProxy.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class AnlingPartnerMoveState : MoveState
    {
        [SerializeField]
        private NavMeshAgentProxy navMeshAgentProxy;

        protected override NavMeshAgent Agent => navMeshAgentProxy.Agent;
    }
}
