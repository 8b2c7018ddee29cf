/*
 * Walks the user toward a shared target transform, using "walk" unless another animation is set.
 * It fails when the target is null and succeeds once path finding is no longer running.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using UnityEngine.AI;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_MoveBack : BHA_PlayAnima
    {

        public SharedTransform _targetTrans;

        public override void OnAwake()
        {
            if (string.IsNullOrEmpty(_animaName))
            {
                _animaName = "walk";
            }
        }
        public override TaskStatus OnUpdate()
        {
            // The base update's result is ignored, so the animation ending never finishes this
            // task.
            base.OnUpdate();

            var trans = _targetTrans.Value;
            if (trans == null)
            {
                return TaskStatus.Failure;
            }

            

			// The path request is re-sent on each update so the destination follows a moving
			// target.
			user.Locomotion.StartPathFind(trans.position, true);
            if (!user.Locomotion.IsPathFindRunning())
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
            
        }

    }


}
