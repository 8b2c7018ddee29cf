/*
 * Walks the character to a point just past a blocking transform, on the line from a target
 * transform through the block, then plays an idle animation when the pathfinder reports arrival.
 * Movement is started through the locomotion pathfinder with an arrival callback. The task stays
 * Running while path finding runs and succeeds when it stops. OnEnd removes the arrival callback
 * so it cannot fire after the task ends.
 */
using UnityEngine;
using UnityEngine.Events;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using Undying.GameCharacter.Enemy;

namespace Undying
{
	[TaskCategory("AI")]
	public class BHA_Confront : BHA_PlayAnima
	{
		#region 字段

		public SharedTransform _targetTrans;
		public SharedTransform _blockTrans;
        public SharedInt _speedIndex;
        public SharedFloat _offsetDis;
        public SharedFloat _waitTime;

        public string _walkAnimName = "walk";
        public string _idleAnimaName = "idle";

        private Vector3 _targetPos;

        private SF.STimer _timerForStop = new SF.STimer(1.5f);

		#endregion

		#region Override

        private Vector3 calculateTargetPos()
        {
            Vector3 targetPos = _targetTrans.Value.position;
            Vector3 blockPos = _blockTrans.Value.position;
            // Extends the target-to-block direction past the block by _offsetDis: target (0,0,0),
            // block (4,0,0) and offset 2 give (6,0,0).
            Vector3 newVec = blockPos - targetPos;
            newVec = newVec.normalized * _offsetDis.Value;
            return blockPos + newVec;
        }
		
		public override void OnAwake()
		{
		}

        public override void OnStart()
        {
            _targetPos = calculateTargetPos();
            enter_move();
            _timerForStop.Restart(-1);
        }

        public override void OnEnd()
        {
            base.OnEnd();
            user.Locomotion.RemoveArrivedCallback();
        }

        private void pathfinder_arrived(bool cancel)
        {
            enter_stopping();
        }

        private void enter_stopping()
        {
            // On arrival the stop timer's interval is set from the shared wait time, and the walk
            // animation is replaced by idle.
            _timerForStop.interval = _waitTime.Value;
            _timerForStop.Restart(-1);
            PlayAnima(_idleAnimaName);
        }

        private void enter_move()
        {
            user.Locomotion.SetPathFindEnable(true);
            // Any non-negative index applies the move data at slot 0 as the path find speeds; a
            // negative index leaves the current settings unchanged.
            if (_speedIndex.Value >= 0)
            {
                Vector3 velos = user.GetMoveData(0);
                user.Locomotion.SetPathFind(velos.x, velos.y, velos.z, 0);
            }
            Vector3 targetPos = calculateTargetPos();
            // The destination is recomputed here from the current target and block positions, with
            // pathfinder_arrived registered as the arrival callback.
            user.Locomotion.StartPathFind(targetPos, false, null, 3, pathfinder_arrived);
            PlayAnima(_walkAnimName);
        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            if (user.Locomotion.IsPathFindRunning() == false)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

		#endregion
	}
}
