/*
 * Plays the recovery-from-dying timeline for the player and blocks state exit until it stops
 * playing.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using Undying.GameCharacter.Player;
using Undying.HFSM;

namespace Undying
{
    public class DyingExitingState : GeneralState
    {
        [SerializeField]
        private GameObject playerGo;

        [SerializeField]
        private TimelineAnimationPlayerV2 dyingExitingAnimationPlayer;

        private IPlayer _player;

        protected override bool NeedExitTime => true;

        /// <summary>
        /// The IPlayer is fetched in Start, so entering this state before Start runs would pass
        /// null to Play.
        /// </summary>
        private void Start()
        {
            _player = playerGo.GetComponent<IPlayer>();    
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            // No cancellation token is passed; OnStateExit stops the player instead.
            this.dyingExitingAnimationPlayer.Play(default, _player);
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            this.dyingExitingAnimationPlayer.Stop();
        }

        /// <summary>
        /// Exit is allowed as soon as the timeline reports it is no longer playing, including right
        /// after a Stop.
        /// </summary>
        protected override bool CanExit(StateBase<string> state)
        {
            return !this.dyingExitingAnimationPlayer.Playing;
        }
    }
}
