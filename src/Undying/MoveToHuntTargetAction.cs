/*
 * GOAP action that walks the agent to the object held as its "Hunt" goal target. Each Perform
 * reissues the destination from the target's current position with obstacle avoidance off and
 * default speed, so a moving target is followed. It succeeds within 0.5 units on the ground plane
 * and fails while on an off-mesh link or when there is no target.
 */
using SGoap;
using UnityEngine;

namespace Undying
{
    public class MoveToHuntTargetAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>
    {
        [SerializeField] private bool drawGizmos;
        private ObstacleAvoidanceAgent obstacleAvoidAgent;
        private Vector3 targetPosition;

        public override float CooldownTime => 1f;

        /// <summary>
        /// Supplies the agent that Perform and the gizmos read.
        /// </summary>
        public void Bind(ObstacleAvoidanceAgent context)
        {
            obstacleAvoidAgent = context;
        }

        public override EActionStatus Perform()
        {
            if (obstacleAvoidAgent.NativeAgent.isOnOffMeshLink)
            {
                return EActionStatus.Failed;
            }
            var target = Agent.GetGoalTarget("Hunt") as GameObject;
            if (target == null)
            {
                return EActionStatus.Failed;
            }
            obstacleAvoidAgent.ObstacleAvoidanceEnable = false;
            obstacleAvoidAgent.UseDefaultSpeed();
            targetPosition = target.transform.position;
            obstacleAvoidAgent.SetDestination(targetPosition);

            var offset = targetPosition - transform.position;
            offset.y = 0f;
            if (offset.magnitude < 0.5f)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }

        private void OnDrawGizmos()
        {
            if (drawGizmos)
            {
                Gizmos.DrawSphere(obstacleAvoidAgent.NativeAgent.pathEndPosition, 0.1f);
                Gizmos.DrawLine(transform.position, obstacleAvoidAgent.NativeAgent.pathEndPosition);
            }
        }
    }
}
