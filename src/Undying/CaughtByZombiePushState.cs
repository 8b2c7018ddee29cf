/*
 * Plays the animation that ends a zombie catch. Setup stores the catch context before entry. On
 * enter, the state's name picks a plain push or knife-attack animator, which is registered with
 * the context and started. The state may leave once the animator has finished and the context has
 * ended, or at once when no context was set.
 */
using UnityEngine;

namespace Undying
{
    public class CaughtByZombiePushState : GeneralState
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 pushAnimationPlayer;

        private ZombieCatchContext _catchContext;
        private PushZombieExitCatchAnimatorBase _pushAnimator;

        protected override bool NeedExitTime => true;

        public void Setup(ZombieCatchContext catchContext)
        {
            _catchContext = catchContext;
        }

        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);

            // A name other than "Push" or "KnifePush" leaves _pushAnimator as it was from an
            // earlier entry.
            switch (state.name)
            {
                case "Push":
                    _pushAnimator = new PushZombieExitCatchAnimator(_catchContext, pushAnimationPlayer);
                    break;

                case "KnifePush":
                    _pushAnimator = new KnifeAttackZombieExitCatchAnimator(_catchContext, pushAnimationPlayer);
                    break;
            }

            _catchContext.AddCatchExitAnimator(_pushAnimator);
            _pushAnimator.Play();
        }

        protected override bool CanExit(Undying.HFSM.StateBase<string> state)
        {
            if (_catchContext == null)
            {
                return true;
            }
            
            if (_pushAnimator.Finished && _catchContext.Ended)
            {
                return true;
            }

            return false;
        }
    }
}
