/*
 * Cycles an NPC through an ordered list of patrol points. Awake starts at the first point, and
 * each SelectNextPatrolPoint call moves to the following one, wrapping to the start after the
 * last.
 */
using Bolt;
using Undying;
using UnityEngine;
using UnityEngine.Rendering;

namespace Undying
{
    public class NPCPatrolBehaviour : MonoBehaviour
    {
        public Transform[] patrolPoints;
        private Transform currentPatrolPoint;

        public Transform CurrentPatrolPoint => currentPatrolPoint;

        private void Awake()
        {
            if (patrolPoints.Length <= 0)
            {
                return;
            }

            currentPatrolPoint = patrolPoints[0];
        }

        public void SelectNextPatrolPoint()
        {
            if (patrolPoints.Length <= 0)
            {
                return;
            }

            var newPatrolPoint = GetNextPatrolPoint();
            
            currentPatrolPoint = newPatrolPoint;
        }

        /// <summary>
        /// Finds the current point and returns the one at the next index, wrapping past the end:
        /// with points A, B, C and current C, index 3 wraps to 0 and A is returned. If current is
        /// null, the first iteration matches and B is returned. If current is not in the array, the
        /// result is null.
        /// </summary>
        private Transform GetNextPatrolPoint()
        {
            Transform newPatrolPoint = null;
            for (int i = 0; i < patrolPoints.Length; i++)
            {
                if (currentPatrolPoint == null || patrolPoints[i] == currentPatrolPoint)
                {
                    int nextPatrolPoint = i + 1;

                    if (nextPatrolPoint >= patrolPoints.Length)
                    {
                        nextPatrolPoint -= patrolPoints.Length;
                    }
                    
                    newPatrolPoint = patrolPoints[nextPatrolPoint];

                    break;
                }
            }

            return newPatrolPoint;
        }
    }
}
