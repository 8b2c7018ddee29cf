/*
 * Plays a push timeline on the character's IPlayer, choosing the knife or normal player from the
 * flag given to Setup before entry. OnPushSignal enables the melee weapon's hit box, and exit
 * disables it only if it was enabled during this entry. The state may leave once the chosen
 * timeline stops playing.
 */
using UnityEngine;

namespace Undying
{
    public class HelpCodyPushState : GeneralState
    {
        [SerializeField]
        private GameObject anling;

        [SerializeField]
        private TimelineAnimationPlayerV2 normalPushAnimationPlayer;

        [SerializeField]
        private TimelineAnimationPlayerV2 knifePushAnimationPlayer;

        [SerializeField]
        private MeleeWeaponBehaviour weapon;

        /// <summary>
        /// Tracks whether OnPushSignal ran since entry, so exit ends the attack only then; entry
        /// clears it.
        /// </summary>
        private bool _weaponEnabled;
        private TimelineAnimationPlayerV2 _animationPlayer;
        private bool _useKnife;
        private Undying.GameCharacter.Player.IPlayer _player;

        protected override bool NeedExitTime => true;

        private void Start()
        {
            _player = anling.GetComponent<Undying.GameCharacter.Player.IPlayer>();
        }

        public void Setup(bool useKnife)
        {
            _useKnife = useKnife;
        }

        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);

            _animationPlayer = _useKnife ? knifePushAnimationPlayer : normalPushAnimationPlayer;
            // Passes the default cancellation token, so this playback is not tied to a token.
            _animationPlayer.Play(default, _player);

            _weaponEnabled = false;
        }

        protected override void OnStateExit(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateExit(state);

            if (_weaponEnabled)
            {
                weapon.AttackEndAndDisableHitBox();
                _weaponEnabled = false;
            }
        }

        protected override bool CanExit(Undying.HFSM.StateBase<string> state)
        {
            return !_animationPlayer.Playing;
        }

        private float AnimationTimeNormalized => (float)(_animationPlayer.Director.time / _animationPlayer.Director.playableAsset.duration);
        
        public void OnPushSignal()
        {
            weapon.AttackStartAndEnableHitBox();
            _weaponEnabled = true;
        }
    }
}
