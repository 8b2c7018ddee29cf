/*
 * Action that advances an NPCPatrolBehaviour on the same object to its next patrol point and
 * publishes that point's position and Transform to shared variables. On awake it also publishes
 * the current point, so the outputs hold a value before the first update.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskName("NPCPatrolBehaviourSelectNextPoint")]
    public class NPCPatrolBehaviourSelectNextPatrolPoint : Action
    {
        private NPCPatrolBehaviour _npcPatrolBehaviour;

        public SharedVector3 PositionResult;
        public SharedTransform TransformResult;

        public override void OnAwake()
        {
            _npcPatrolBehaviour = GetComponent<NPCPatrolBehaviour>();
            if (_npcPatrolBehaviour == null)
            {
                return;
            }
            var nextPatrolPoint = _npcPatrolBehaviour.CurrentPatrolPoint;
            // When the current point is null, the outputs keep their previous values.
            if (nextPatrolPoint != null)
            {
                PositionResult.Value = nextPatrolPoint.position;
                TransformResult.Value = nextPatrolPoint;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (_npcPatrolBehaviour == null)
            {
                // Fails only when no NPCPatrolBehaviour is on the object; a null next point still
                // returns Success.
                return TaskStatus.Failure;
            }
            
            _npcPatrolBehaviour.SelectNextPatrolPoint();
            var nextPatrolPoint = _npcPatrolBehaviour.CurrentPatrolPoint;
            if (nextPatrolPoint != null)
            {
                PositionResult.Value = nextPatrolPoint.position;
                TransformResult.Value = nextPatrolPoint;
            }

            return TaskStatus.Success;
        }
    }
}
