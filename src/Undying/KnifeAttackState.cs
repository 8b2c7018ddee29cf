/*
 * Plays a timeline on entry. With needsExitTime set in Awake, the state can leave only once that
 * timeline stops playing.
 */
using UnityEngine;

namespace Undying
{
    public class KnifeAttackState : GeneralState
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        
        protected override void Awake()
        {
            base.Awake();
            State.needsExitTime = true;
        }
        
        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);
            animationPlayer.Play();
        }

        protected override bool CanExit(Undying.HFSM.StateBase<string> state)
        {
            return !animationPlayer.Playing;
        }

        private float AnimationTimeNormalized => (float)(animationPlayer.Director.time / animationPlayer.Director.playableAsset.duration);
    }
}
