/*
 * Brings a sitting character back up. It asks the timeline player to leave its loop, keeps
 * navigation disabled while that plays out, and allows exit once playback has stopped.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class ExitingSitState : GeneralState
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        [SerializeField]
        private ObstacleAvoidanceAgent avoidanceAgent;

        protected override bool NeedExitTime => true;

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            // StopLoop runs unawaited; CanExit polls Playing instead of waiting on the task.
            animationPlayer.StopLoop(true).Forget();
            avoidanceAgent.NativeAgent.enabled = false;
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            // Navigation is restored only after the stand-up has finished playing.
            avoidanceAgent.NativeAgent.enabled = true;
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // Exit is held until the timeline player reports it has stopped.
            return !animationPlayer.Playing;
        }
    }
}
