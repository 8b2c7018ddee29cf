/*
 * Plays the sit-down timeline on the partner and starts it looping. It turns off the navigation
 * agent while sitting and allows exit only after the first 2.6 seconds of the timeline.
 */
using Undying.GameCharacter.Player;
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class EnteringSitState : GeneralState
    {
        [SerializeField]
        private CodyPartnerController cody;

        [SerializeField]
        private ObstacleAvoidanceAgent avoidanceAgent;

        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        protected override void Awake()
        {
            base.Awake();
            // Exit requests wait for CanExit instead of leaving at once.
            this.State.needsExitTime = true;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            animationPlayer.Play(default, cody);
            animationPlayer.StartLoop();
            // Disabled after the timeline starts, so navigation cannot move the character during
            // the sit.
            avoidanceAgent.NativeAgent.enabled = false;
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            // Re-enabled on exit. ExitingSitState disables it again if that state comes next.
            avoidanceAgent.NativeAgent.enabled = true;
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // Director time is in seconds, so exit is allowed once playback passes 2.6 s. Loop
            // restarts that reset time can block it again.
            return animationPlayer.Director.time > 2.6f;
        }
    }
}
