/*
 * Moves the character into a hide point. It snaps the NavMeshAgent to the entry position, disables
 * it, and faces the entry direction. It then plays the enter timeline and blocks exit until the
 * timeline is almost done. Setup must supply the hide point before entry. HiddenState later calls
 * StopAnimation.
 */
using Undying.Actor;
using Undying.GameCharacter;
using Undying.HFSM;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class EnteringHideState : GeneralState
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 enterHidePointAnimationPlayer;

        [SerializeField]
        private NavMeshAgent navMeshAgent;

        private HidePointBehaviour _hidePoint;

        private bool _exited;

        protected override bool NeedExitTime => true;

        public void Setup(HidePointBehaviour hidePoint)
        {
            // Must be called before each entry, because OnStateEnter dereferences _hidePoint.
            _hidePoint = hidePoint;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            _exited = false;

            // Warp needs an active agent on the NavMesh, so it comes before disabling the agent.
            navMeshAgent.Warp(_hidePoint.GetEnterHidePointPosition());
            this.navMeshAgent.enabled = false;
            var direction = _hidePoint.GetEnterHidePointDirection();
            // Looks one unit along the hide point's direction from the new position, keeping world
            // up.
            navMeshAgent.transform.LookAt(navMeshAgent.transform.position + direction, Vector3.up);

            PlayerEnterAnimation();
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            this.navMeshAgent.enabled = false;
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // Uses normalized progress. For example, a 2-second asset at time 1.99 gives 0.995,
            // which allows exit; stopping the director early keeps this false unless time is
            // reset.
            return enterHidePointAnimationPlayer.Director.time / enterHidePointAnimationPlayer.Director.playableAsset.duration > 0.99f;
        }

        /// <summary>
        /// Fire-and-forget: OnStateEnter does not wait for the timeline, and exceptions from the
        /// await are not returned to the caller.
        /// </summary>
        private async void PlayerEnterAnimation()
        {
            var partner = CharacterService.GetPartnerPlayer();
            await enterHidePointAnimationPlayer.Play(default, partner);
        }

        /// <summary>
        /// Called from HiddenState's exit, so the enter timeline is halted when the character
        /// leaves the hide point.
        /// </summary>
        public void StopAnimation()
        {
            enterHidePointAnimationPlayer.Stop();
        }
    }
}
