/*
 * Plays a character's reaction to a hit and decides when the reaction may end or give way to
 * death. Setup stores the hurt level, whether the hit came from behind and its direction before
 * entry. On entry, the config cell for that level chooses the player: a cell titled PushDown gets
 * a knock-down player, and any other cell gets a single hurt clip at its front or back speed. Each
 * tick forwards the character's delta time to the player. Exit is allowed once 0.05 s have passed
 * and the player reports Finished. Outside code asks CanTranslationToDie before switching to death
 * and forwards later hits through OnTriggerHurt.
 */
using SF;
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class ZombieAndNPCHurtState : GeneralState
    {
        private const string animName_hurt = "hurt_1";
        private const string animName_hurtBack = "hurt_back_1";
        private const string animName_hurtPush = "hold_pushover";
        private const string animName_hurtGround = "hurt_ground";
        
        [SerializeField]
        private LegacyZombieAndNPCCharacter character;
        private bool _isBehind;
        /// <summary>
        /// Level 1 is used when Setup has not been called.
        /// </summary>
        private int _hurtLevel = 1;
        private Vector3 _direction = Vector3.forward;
        private ZombieAndNPCHurtState.HurtAnimationPlayer _hurtAnimationPlayer;
        /// <summary>
        /// Seconds spent in the ground loop before standing up.
        /// </summary>
        private const float HurtDownGetUpTime = 3f;

        protected override bool NeedExitTime => true;

        /// <summary>
        /// Stays true for the whole stay, including the stand-up, because the player is chosen once
        /// on entry.
        /// </summary>
        public bool IsDown => _hurtAnimationPlayer is PushDownAnimationPlayer;

        public void Init(LegacyZombieAndNPCCharacter ch)
        {
            character = ch;
        }

        public void Setup(int hurtLevel, bool isBehind, Vector3 direction)
        {
            _hurtLevel = hurtLevel;
            _isBehind = isBehind;
            _direction = direction;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            // A new player is built on each entry, so nothing from an earlier hit carries over.
            _hurtAnimationPlayer = GetAnimationPlayer();
            _hurtAnimationPlayer.Play();
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);
            _hurtAnimationPlayer.Update(character.DeltaTime);
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // Both conditions are required; for example, at 0.03 s in the state with Finished
            // already true, the state still stays.
            if (State.timer > 0.05f && _hurtAnimationPlayer.Finished) return true;

            return false;
        }
        
        public bool CanTranslationToDie()
        {
            // The same 0.05 s floor applies before death may interrupt; after that the decision
            // belongs to the player.
            if (State.timer < 0.05f) 
                return false;
            return _hurtAnimationPlayer.CanTranslationToDie();
        }

        #region Animator
        private HurtAnimationPlayer GetAnimationPlayer()
        {
            // The cell's title picks the player type, and its move velocity and time drive the
            // knock-back for either type.
            EnemyConfig.HurtTranslationInfoCell cell = SingletonData.EnemyConfig._info.GetCellByLevel(_hurtLevel);
            if (cell._title == "PushDown")
            {
                PushDownAnimationPlayer pushDown = new PushDownAnimationPlayer(character, _direction);
                pushDown.SetupMoveBack(
                    cell._moveVelo,
                    cell._moveTime);
                return pushDown;
            }

            NormalHurtAnimationPlayer normalHurt =
                new NormalHurtAnimationPlayer(character, _direction, _isBehind,
                    _isBehind ? cell._hurtBackAnimSpeed : cell._hurtAnimSpeed);
            normalHurt.SetupMoveBack(
                cell._moveVelo,
                cell._moveTime);
            return normalHurt;
        }

        #endregion

        public void OnTriggerHurt()
        {
            _hurtAnimationPlayer.TriggerHurt();
        }

        /// <summary>
        /// Play runs once on entry, Update each tick, and Finished feeds CanExit. The defaults
        /// block death and ignore further hits.
        /// </summary>
        private abstract class HurtAnimationPlayer
        {
            public bool Finished { get; protected set; }

            public abstract void Play();

            public virtual void Update(float deltaTime)
            {
            }

            public virtual bool CanTranslationToDie()
            {
                return false;
            }

            public virtual void TriggerHurt()
            {
            }
        }

        private class NormalHurtAnimationPlayer : HurtAnimationPlayer
        {
            private LegacyZombieAndNPCCharacter _character;
            private Vector3 _direction;
            private bool _isBehind;
            private float _animationSpeed;
            private float _moveBackSpeed;
            private float _moveBackTime;

            private float _timer;
            private readonly Animator _animator;

            public NormalHurtAnimationPlayer(LegacyZombieAndNPCCharacter character, Vector3 direction, bool isBehind,
                float animationSpeed)
            {
                _character = character;
                _direction = direction;
                _isBehind = isBehind;
                _animationSpeed = animationSpeed;
                _animator = character.AnimaController;
            }

            public void SetupMoveBack(float speed, float time)
            {
                _moveBackSpeed = speed;
                _moveBackTime = time;
            }

            public override void Play()
            {
                _timer = 0;

                // Animation
                string animID = _isBehind ? animName_hurtBack : animName_hurt;
                // hurtSpeed is set before playing, and the clip restarts at time 0 on layer 0, so
                // a repeated hit replays it from the start.
                _animator.SetFloat("hurtSpeed", _animationSpeed);
                string anim = _character.GetAnimName(animID);
                _animator.Play(anim, 0, 0);

                // Direction
                if (_isBehind)
                {
                    // A hit from behind turns the character toward a point 2 units along the hit
                    // direction.
                    _character.Locomotion.StartRotYTo(_character.transform.position + _direction * 2);
                }

                // MoveBack
                if (_character.CanMoveBack)
                {
                    // The knock-back is applied only when the character allows it.
                    _character.AddMoveBackEffect(_direction, _moveBackSpeed, _moveBackTime);
                }
            }

            public override void Update(float deltaTime)
            {
                _timer += deltaTime;
                // Judged afresh each update, so a time read from the previous clip before the hurt
                // clip has started is cleared once it plays.
                Finished = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.99f;
            }

            public override bool CanTranslationToDie()
            {
                // Death may interrupt only outside transitions, once the hurt clip is past 34% of
                // its length.
                if (_animator.IsInTransition(0))
                {
                    return false;
                }

                if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.34f)
                { 
                    return true;
                }

                return false;
            }
        }
        
        
        private class PushDownAnimationPlayer : HurtAnimationPlayer
        {
            private LegacyZombieAndNPCCharacter _character;
            private Vector3 _direction;
            /// <summary>
            /// The flags run in sequence: downing, then groundStruggling, then gettingUp, then
            /// Finished.
            /// </summary>
            public bool downing;
            public bool groundStruggling;
            private bool groundHurting;
            private float struggleTime;
            public bool gettingUp;
            private float _moveBackSpeed;
            private float _moveBackTime;

            private readonly Animator _animator;


            public PushDownAnimationPlayer(LegacyZombieAndNPCCharacter character, Vector3 direction)
            {
                _character = character;
                _direction = direction;
                _animator = character.AnimaController;
            }
            
            public void SetupMoveBack(float speed, float time)
            {
                _moveBackSpeed = speed;
                _moveBackTime = time;
            }

            public override void Play()
            {
                // Animation
                string hurtAnimID = animName_hurtPush;

                downing = true;

                string anim = _character.GetAnimName(hurtAnimID);
                // The short cross-fade is waited out in Update, which returns while any transition
                // runs.
                _animator.CrossFade(anim,0.1f);

                // Direction
                Vector3 playerPos = _character.transform.position;
                Vector3 heightOffset = new Vector3(0, 0.5f, 0);
                // The debug lines show the hit direction for one second: a short red segment
                // followed by a blue one.
                Debug.DrawLine(playerPos + heightOffset + _direction * 0.1f,
                    playerPos + heightOffset + _direction, Color.blue, 1.0f);
                Debug.DrawLine(playerPos + heightOffset,
                    playerPos + heightOffset + _direction * 0.1f, Color.red, 1.0f);
                // Faces the point 2 units back against the hit direction.
                _character.Locomotion.StartRotYTo(playerPos - _direction * 2);

                // MoveBack
                if (_character.CanMoveBack)
                {
                    _character.AddMoveBackEffect(_direction, _moveBackSpeed, _moveBackTime);
                }
            }

            public override void Update(float deltaTime)
            {
                if (!Finished)
                {
                    if (_animator.IsInTransition(0))
                    {
                        // Skipping transition frames keeps the previous clip's time from being
                        // read as the new clip's.
                        return;
                    }

                    float curTime = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

                    // Checks run from the last stage to the first, so a stage entered this tick is
                    // first judged on the next tick, against the clip it started.
                    if (gettingUp)
                    {
                        if (curTime > 0.99f)
                        {
                            Finished = true;
                        }
                    }

                    if (groundStruggling)
                    {
                        struggleTime += deltaTime;
                        // For example, struggling begins counting after the fall ends and stands
                        // up once more than 3 s have been added, with ticks spent in transition
                        // not counted.
                        if (struggleTime > HurtDownGetUpTime)
                        {
                            groundStruggling = false;
                            gettingUp = true;
                            PlayAnimationDirect("hold_stand_up");
                        }
                    }

                    if (downing)
                    {
                        if (curTime > 0.99f)
                        {
                            downing = false;
                            groundStruggling = true;
                            PlayAnimationDirect("hold_pushover_loop");
                        }
                    }
                }
            }

            public override bool CanTranslationToDie()
            {
                // Death is allowed once the fall is over, during the ground loop, the stand-up and
                // after.
                return !downing;
            }

            public override void TriggerHurt()
            {
                // Only hits taken during the ground loop play hurt_ground, restarted from the
                // beginning. The struggle time keeps counting, and the stand-up later replaces the
                // hit clip.
                if (groundStruggling)
                {
                    // Play Hit Anim
                    groundHurting = true;
                    PlayAnimationDirect(animName_hurtGround);
                }
            }

            private void PlayAnimationDirect(string anima)
            {
                anima = _character.GetAnimName(anima);
                // Restarts at time 0 on layer 0 with no cross-fade.
                _animator.Play(anima, 0, 0);
            }
        }
    }
}
