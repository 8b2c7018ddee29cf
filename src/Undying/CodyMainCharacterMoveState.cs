/*
 * Moves the main character with its NavMeshAgent at a fixed speed.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class CodyMainCharacterMoveState : MoveState
    {
        [SerializeField]
        private CodyMainCharacterController cody;

        protected override NavMeshAgent Agent => cody.NavAgent;

        /// <summary>
        /// Constant 5, regardless of distance or the base class's speed logic.
        /// </summary>
        protected override float GetSpeed()
        {
            return 5f;
        }
    }
}
