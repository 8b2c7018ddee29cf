/*
 * Turns off the agent's auto-braking for as long as the hand-holding command is active, and
 * restores it afterwards.
 */
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class HoldHandCommandState : StateMachineStateBehaviour
    {
        [SerializeField]
        private NavMeshAgentProxy agentProxy;

        protected override void Awake()
        {
            base.Awake();
            // Exit happens immediately on request, with no wait for CanExit.
            this.State.needsExitTime = false;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            // Without braking, the agent keeps its speed near each destination instead of slowing
            // down.
            agentProxy.Agent.autoBraking = false;
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            // Always set back to true on exit, whatever value it had before entry.
            agentProxy.Agent.autoBraking = true;
        }
    }
}
