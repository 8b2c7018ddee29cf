/*
 * Player hurt state: on entry it plays the "hurt_1" animation and the hurt sound at the player's
 * position, and it sets _rundone once the animation passes 90% of its normalized time.
 */
using Undying.Service;
using UnityEngine;

namespace Undying.Player
{
    public class State_Hurt : AnlingStateBase
    {
        private bool _rundone;

        private void enter_hurt_anim()
        {
            PlayAnimationDirect("hurt_1");

            SoundsManager.PlayHurtSound(user.transform.position);
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            // _rundone is cleared on both entry and exit, so each hurt starts with it false.
            _rundone = false;

            enter_hurt_anim();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _rundone = false;
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
            
            
            if (animaNormalizedTime > 0.9f && !_rundone)
            {
                _rundone = true;
            }
            
        }


        private Vector3 v;
    }
}
