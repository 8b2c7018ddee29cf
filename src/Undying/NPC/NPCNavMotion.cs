/*
 * Wraps one NavMeshAgent so NPC code can toggle it, tune its speed, turning and acceleration, send
 * it to a point, poll for arrival, teleport it, and pause or resume it. SetDestination only works
 * while the agent is on a NavMesh.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying.NPC
{
    public class NPCNavMotion
    {
        private NavMeshAgent _navAgent;

        public NPCNavMotion(NavMeshAgent navAgent)
        {
            _navAgent = navAgent;
        }

        public void SetEnabled(bool enabled)
        {
            _navAgent.enabled = enabled;
        }

        public void SetMotionData(float speed, float angularSpeed, float acceleration)
        {
            _navAgent.speed = speed;
            _navAgent.angularSpeed = angularSpeed;
            _navAgent.acceleration = acceleration;
        }

        public void SetSpeed(float speed)
        {
            _navAgent.speed = speed;
        }

        public void SetStoppingDistance(float stoppingDistance)
        {
            _navAgent.stoppingDistance = stoppingDistance;
        }

        /// <summary>
        /// Skips the request with an error log when the agent is off the NavMesh, and logs an error
        /// when the agent rejects the destination; neither case throws.
        /// </summary>
        public void SetDestination(Vector3 target)
        {
            if (!_navAgent.isOnNavMesh)
            {
                SLog.Error("NPC", "NavMeshAgent not bind to navmesh");
                return;
            }
            if (!_navAgent.SetDestination(target))
            {
                SLog.Error("NPC", "SetDestination false");
            }
        }

        public bool IsArrived()
        {
            // While a path is still being computed, remainingDistance does not yet describe it, so
            // arrival is reported as false.
            if (_navAgent.pathPending)
            {
                return false;
            }
            // Within the stopping distance, inclusive, so a stopping distance of 0 is reached
            // once remaining distance drops to 0.
            return _navAgent.remainingDistance <= _navAgent.stoppingDistance;
        }

        public void Warp(Vector3 pos)
        {
            _navAgent.Warp(pos);
        }

        /// <summary>
        /// isStopped halts movement but keeps the path, so Resume continues toward the same
        /// destination.
        /// </summary>
        public void Stop()
        {
            _navAgent.isStopped = true;
        }

        public void Resume()
        {
            _navAgent.isStopped = false;
        }
    }
}
