/*
 * Moves the user toward a shared follow target using the walk animation. It re-requests path
 * finding to the target each time the half-second timer expires. It ends with success, the idle
 * animation and paused path finding once within _followDistance on the XZ plane. The base update's
 * own result is discarded, so the animation ending never finishes the task.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using SF.Ext;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_Follow : BHA_PlayAnima
    {

        public string _walkAnimName = "walk";
        public string _idleAnimaName = "idle";
        public SharedTransform _followTargetTrans;
        public float _followDistance = 0.8f;
        public float _preOffset = 0.0f;

		public SharedInt _speedIndex;

		STimer _timer = new STimer(0.5f);

		/// <summary>
		/// The destination leads the target along its forward axis, e.g. position (2,0,5), forward
		/// (0,0,1) and _preOffset 1.5 give (2,0,6.5); with the default 0 it is the target's own
		/// position.
		/// </summary>
		Vector3 targetPos()
		{
            var trans = _followTargetTrans.Value;
            return (trans.position)+(trans.forward* _preOffset);
		}
        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            if (_timer.OverTime())
            {
                _timer.Restart(-1);
                // A non-negative speed index reapplies the settings from GetMoveData(0) before
                // each new path request.
                if (_speedIndex.Value >= 0)
                {
                    var data = user.GetMoveData(0);
                    user.Locomotion.SetPathFind(data[0], data[1], data[2], 0.0f);
                }

                PlayAnima(_walkAnimName, 0.15f);
				user.Locomotion.StartPathFind(targetPos(), true);
			}

            // Arrival is measured against the target's actual position, not the offset
            // destination.
            if (SUtils.CheckNearby_XZ(user.transform.position, _followTargetTrans.Value.position, _followDistance))
            {
                PlayAnima(_idleAnimaName, 0.15f);

                user.Locomotion.PausePathFind();

                return TaskStatus.Success;
            }

            return TaskStatus.Running;

        }
    }
}
