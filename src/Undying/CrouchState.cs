/*
 * Crouch state that can play a hurt timeline on request and stops that timeline if the state exits
 * mid-play.
 */
using Undying.HFSM;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    public class CrouchState : GeneralState
    {
        [SerializeField]
        private PlayableDirector hurtAnimationPlayer;

        /// <summary>
        /// Called from outside the state machine; it does not change state.
        /// </summary>
        public void PlayHurt()
        {
            this.hurtAnimationPlayer.Play();
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            // Stops only a playing director, so a finished or paused one is left alone.
            if (this.hurtAnimationPlayer.state == PlayState.Playing)
            {
                this.hurtAnimationPlayer.Stop();
            }
        }
    }
}
