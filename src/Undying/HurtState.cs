/*
 * Plays a full-body hurt timeline for the player and waits for it before exit. It also offers a
 * separate upper-body hurt clip that can play on another Animator layer without a state change.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class HurtState : GeneralState
    {
        [SerializeField]
        private GameObject character;

        [SerializeField]
        private Animator characterAnimator;

        [SerializeField]
        private TimelineAnimationPlayerV2 hurtAnimationPlayer;

        private IPlayer _player;

        protected override bool NeedExitTime => true;

        private void Start()
        {
            // Resolved in Start, so the IPlayer is null if the state is entered before Start runs.
            _player = character.GetComponent<IPlayer>();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            // The token is tied to this GameObject's destruction, so playback is cancelled if the
            // object is destroyed.
            hurtAnimationPlayer.Play(this.gameObject.GetCancellationTokenOnDestroy(), _player);
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
        }

        public void PlayHurtOnlyUpperBody()
        {
            // Plays on Animator layer 2, so only that layer's body parts show the hurt pose.
            this.characterAnimator.Play("Hurt", 2);
        }
    }
}
