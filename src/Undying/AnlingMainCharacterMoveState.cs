/*
 * Moves the main character's NavMeshAgent at speed 5, both through GetSpeed and by setting the
 * agent speed on enter. It cross-fades to the clip named by the virtual MoveAnimationName. On exit
 * it fades to "Normal" before the base exit runs, skipping the fade when the controller reference
 * is null.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class AnlingMainCharacterMoveState : MoveState
    {
        [SerializeField]
        private AnlingMainCharacterController playerController;

        protected override NavMeshAgent Agent => playerController.NavAgent;
        protected virtual string MoveAnimationName => "mom_movement";

        protected override float GetSpeed()
        {
            return 5f;
        }
        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);
            playerController.NavAgent.speed = 5f;
            playerController.AnimatorProxy.animator.CrossFade(MoveAnimationName, 0.1f);
        }

        protected override void OnStateExit(Undying.HFSM.StateBase<string> state)
        {
            if (playerController != null)
            {
                playerController.AnimatorProxy.animator.CrossFade("Normal", 0.1f);
            }
            
            base.OnStateExit(state);
        }
    }
}
