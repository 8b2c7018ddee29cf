/*
 * Moves the partner through an obstacle-avoidance wrapper around a NavMeshAgent. Speed can
 * optionally be shaped by how far the partner still has to go.
 */
using Undying.HFSM;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class CodyPartnerMoveState : MoveState
    {
        [SerializeField]
        private ObstacleAvoidanceAgent obstacleAvoidAgent;

        [SerializeField]
        private bool useSpeedCurve;

        [SerializeField]
        private AnimationCurve speedCurve;

        protected override NavMeshAgent Agent => obstacleAvoidAgent.NativeAgent;

        protected override void Awake()
        {
            base.Awake();

            // Exit requests wait for the base class's CanExit rather than cutting the move short.
            this.State.needsExitTime = true;
        }

        protected override float GetSpeed()
        {
            // The curve's x axis is the remaining distance. For example, a curve mapping 0 to 1
            // and 10 to 3 gives speed 2 at 5 units away.
            if (useSpeedCurve)
            {
                return speedCurve.Evaluate(this.obstacleAvoidAgent.GetRemainDistance());
            }
            else
            {
                return base.GetSpeed();
            }
        }

        /// <summary>
        /// Uses the avoidance agent's own distance, so base logic that reads this stays consistent
        /// with the curve input.
        /// </summary>
        protected override float GetRemainDistance()
        {
            return obstacleAvoidAgent.GetRemainDistance();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            // Set after base entry, so this value replaces anything the base assigned on entry.
            obstacleAvoidAgent.TargetSpeed = 3;
        }
    }
}
