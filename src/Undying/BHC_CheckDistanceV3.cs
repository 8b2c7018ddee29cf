/*
 * Succeeds when the user is strictly closer than _distance to the shared position. A distance
 * exactly equal to _distance fails, and a _distance of 0 or below always fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying {
    [TaskCategory("AI")]
    public class BHC_CheckDistanceV3 : BHC_Base
    {
        public SharedVector3 _targetVector3;

        public float _distance;

        public override TaskStatus OnUpdate()
        {
            var targetPos = _targetVector3.Value;
            if (SF.SUtils.GetDistance(user.transform.position, targetPos) < _distance)
            {
                return TaskStatus.Success;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }
    }
}
