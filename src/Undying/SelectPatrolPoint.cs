/*
 * Cycles through an array of patrol transforms and writes the chosen point's position and
 * transform to shared variables. Awake selects the first point, and each update then moves to the
 * point after the current one, wrapping at the end. An empty array makes updates fail.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    public class SelectPatrolPoint : Action
    {
        public Transform[] patrolPoints;
        private Transform currentPatrolPoint;
        public SharedVector3 PositionResult;
        public SharedTransform TransformResult;

        public override void OnAwake()
        {
            if (patrolPoints.Length > 0)
            {
                currentPatrolPoint = patrolPoints[0];

                PositionResult.Value = currentPatrolPoint.position;

                TransformResult.Value = currentPatrolPoint;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (patrolPoints.Length == 0)
                return TaskStatus.Failure;

            Transform patrolPoint = GetNextPatrolPoint();
            currentPatrolPoint = patrolPoint;

            PositionResult.Value = currentPatrolPoint.position;

            TransformResult.Value = currentPatrolPoint;

            return TaskStatus.Success;
        }

        private Transform GetNextPatrolPoint()
        {
            Transform nextPatrolPoint = null;

            for (int i = 0; i < patrolPoints.Length; i++)
            {
                // The current point is matched by reference. For three points with the current one
                // at index 2, nextIndex 3 wraps to 0. With no current point, the loop stops at
                // index 0 and yields index 1, or index 0 in a one-point array.
                if (currentPatrolPoint == null || patrolPoints[i] == currentPatrolPoint)
                {
                    int nextIndex = i + 1;
                    if (nextIndex >= patrolPoints.Length)
                    {
                        nextIndex -= patrolPoints.Length;
                    }

                    nextPatrolPoint = patrolPoints[nextIndex];
                    break;
                }
            }

            return nextPatrolPoint;
        }
    }
}
