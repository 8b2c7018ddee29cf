/*
 * Behavior-tree action that drives a NavMeshAgent toward a shared target object and re-paths when
 * the target moves, then turns in place until it faces the target. OnStart applies the MoveData to
 * the agent and caches the target position. OnUpdate compares the agent against that cache. OnEnd
 * stops the agent by pointing it at its own position.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
	/// <summary>
	/// 接近目标
	/// </summary>
	public class ApproachingTargetAction : Action
	{
		public SharedGameObject target;
		/// <summary>
		/// Extra distance added to the agent's stopping distance, so with StopDistance 1 arrival
		/// counts within 1.5 units.
		/// </summary>
		public float ReachedDestinationBuffer = 0.5f;
		public float rotateSpeed = 360;
		public float stopRotateAngle = 15;
		public MoveData MoveData;

		Vector3 _destinationCache;
		UnityEngine.AI.NavMeshAgent _navMeshAgent;

		public override void OnAwake()
		{
			_navMeshAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();
		}

		public override void OnStart()
		{
			base.OnStart();
			_destinationCache = target.Value.transform.position;
			SetDestination(_destinationCache);
			SetMoveData(MoveData);
		}

		public override TaskStatus OnUpdate()
		{
			//目标点一直不到达,说明目标点的位置可能已经发生位置改变,需要重新设置目的地
			if (!ReachedDestination())
			{
				// The action re-paths only when the target has drifted more than 0.1 from the
				// cached point, which avoids a SetDestination call on every frame.
				var dis = Vector3.Distance(_destinationCache, target.Value.transform.position);
				if (dis > 0.1f)
				{
					_destinationCache = target.Value.transform.position;
					SetDestination(_destinationCache);
				}
				return TaskStatus.Running;
			}

			// Once in range, the action turns toward the cached point at rotateSpeed degrees per
			// second; at 360, a 90 degree turn takes a quarter second.
			if (!IsLookTarget())
			{
				RotateToward(Time.deltaTime);
				return TaskStatus.Running;
			}

			return TaskStatus.Success;
		}

		public override void OnEnd()
		{
			_navMeshAgent.SetDestination(transform.position);
		}

		private void SetDestination(Vector3 position)
		{
			_navMeshAgent.SetDestination(position);
		}

		private void SetMoveData(MoveData data)
		{
			_navMeshAgent.speed = data.MoveSpeed;
			_navMeshAgent.angularSpeed = data.TurnSpeed;
			_navMeshAgent.stoppingDistance = data.StopDistance;
		}

		bool ReachedDestination()
		{
			return Vector3.Distance(_navMeshAgent.transform.position, _destinationCache)
				<= _navMeshAgent.stoppingDistance + ReachedDestinationBuffer;
		}

		/// <summary>
		/// 旋转朝向目标点
		/// </summary>
		/// <param name="deltaTime">每帧转向增加值</param>
		private void RotateToward(float deltaTime)
		{
			var fromDir = Plane(_destinationCache - transform.position);
			var targetRotate = Quaternion.LookRotation(fromDir, Vector3.up);
			transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotate, rotateSpeed * deltaTime);
		}

		/// <summary>
		/// This check uses the flattened vector, so a height difference does not keep the angle
		/// at or above stopRotateAngle.
		/// </summary>
		bool IsLookTarget()
		{
			return Vector3.Angle(transform.forward, Plane(_destinationCache - transform.position)) < stopRotateAngle;
		}

		Vector3 Plane(Vector3 input)
		{
			input.y = 0;
			return input;
		}
	}

	/// <summary>
	/// Per-action agent settings copied onto the NavMeshAgent in OnStart as speed, angular speed
	/// and stopping distance.
	/// </summary>
	[System.Serializable]
	public class MoveData
	{
		public float MoveSpeed = 5;
		public float TurnSpeed = 30;
		public float StopDistance = 1;
	}
}
