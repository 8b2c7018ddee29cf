/*
 * Drives a dash on the controller's NavMeshAgent. On enter it sets the agent speed to 5 and
 * cross-fades to the sneak dash clip when the knife flag from Setup is set, otherwise to the
 * rescue dash clip. On exit it fades back to "mom_movement". Setup must run before entry for the
 * flag to apply.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class AnlingHelpPartnerDashMoveState : HelpPartnerDashMoveState
    {
        [SerializeField]
        private AnlingMainCharacterController playerController;

        protected override NavMeshAgent Agent => playerController.NavAgent;
        private string MoveAnimationName => _useKnife ? "mom_normal_sneak_dash" : "mom_normal_rescue_dash";
        
        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);
            playerController.NavAgent.speed = 5f;
            playerController.AnimatorProxy.animator.CrossFade(MoveAnimationName, 0.1f);
        }
        
        protected override void OnStateExit(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateExit(state);
            playerController.AnimatorProxy.animator.CrossFade("mom_movement", 0.1f);
        }
    }
}
