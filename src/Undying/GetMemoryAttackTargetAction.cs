/*
 * Conditional that copies the remembered attack target's Entity into the shared result and
 * succeeds, or fails when AttackTargetMemory holds no target.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
	public class GetMemoryAttackTargetAction : Conditional
	{
		public SharedGameObject result;

		AttackTargetMemory _attackTargetMemory;

		public override void OnStart()
		{
			_attackTargetMemory = GetComponent<AttackTargetMemory>();
		}

		public override TaskStatus OnUpdate()
		{
			if (_attackTargetMemory.LastAttackTarget != null)
			{
				result.Value = _attackTargetMemory.LastAttackTarget.Entity;
				return TaskStatus.Success;
			}
			else
			{
				return TaskStatus.Failure;
			}
		}
	}
}
