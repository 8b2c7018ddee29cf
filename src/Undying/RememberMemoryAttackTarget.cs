/*
 * Action that stores the shared target's IAttackTarget in AttackTargetMemory; a null target passes
 * null, which the memory ignores.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
	public class RememberMemoryAttackTarget : Action
	{
		public SharedGameObject target;

		AttackTargetMemory _attackTargetMemory;

		public override void OnStart()
		{
			_attackTargetMemory = GetComponent<AttackTargetMemory>();
		}

		public override TaskStatus OnUpdate()
		{
			if (target.Value != null)
			{
				if (target.Value.TryGetComponent<IAttackTarget>(out var attackTarget))
				{
					_attackTargetMemory.SetMemoryAttackTarget(attackTarget);
				}
			}
			else
			{
				_attackTargetMemory.SetMemoryAttackTarget(null);
			}
			// Returns Failure in every case, including after a successful store.
			return TaskStatus.Failure;
		}
	}
}
