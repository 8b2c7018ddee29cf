/*
 * Plugs the main character controller's NavMeshAgent into the inherited help-partner dash move.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class CodyHelpPartnerDashMoveState : HelpPartnerDashMoveState
    {
        [SerializeField]
        private CodyMainCharacterController cody;

        protected override NavMeshAgent Agent => cody.NavAgent;
    }
}
