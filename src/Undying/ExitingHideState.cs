/*
 * Plays the leave-hide-point animation. It disables the NavMeshAgent, turns the character to face
 * away from the hide point's entry direction, and re-enables the agent only when the state exits
 * after playback ends.
 */
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class ExitingHideState : GeneralState
    {
        [SerializeField]
        private AnimationPlayer exitHidePointAnimationPlayer;

        [SerializeField]
        private NavMeshAgent navMeshAgent;

        private HidePointBehaviour _hidePoint;

        private bool _exited;

        protected override bool NeedExitTime => true;

        public void Setup(HidePointBehaviour hidePoint)
        {
            // Must be set before entry; OnStateEnter reads the entry direction from it.
            _hidePoint = hidePoint;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            this.navMeshAgent.enabled = false;
            var player = CharacterService.GetCody();
            var direction = _hidePoint.GetEnterHidePointDirection();
            // The negated entry direction points the character back out of the hide point.
            player.GetTransform().LookAt(player.Position + -direction, Vector3.up);
            exitHidePointAnimationPlayer.Play(default, player);
            _exited = true;
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            // The agent comes back only on exit, after CanExit has let the animation finish.
            this.navMeshAgent.enabled = true;
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // True as soon as the animation player stops, so exit waits for the whole clip.
            return !exitHidePointAnimationPlayer.Playing;
        }
    }
}
