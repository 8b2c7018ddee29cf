/*
 * Holds the character at a hide point with navigation disabled. On leaving, it restores navigation
 * and stops the entering animation.
 */
using Undying.Actor;
using Undying.HFSM;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class HiddenState : GeneralState
    {
        [SerializeField]
        private EnteringHideState enteringHideState;

        [SerializeField]
        private NavMeshAgent navMeshAgent;

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            // Disabled again in case a state between entering and hidden re-enabled the agent.
            this.navMeshAgent.enabled = false;
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            this.navMeshAgent.enabled = true;
            // The enter timeline can still be running on arrival here, so it is stopped on exit.
            enteringHideState.StopAnimation();
        }
    }
}
