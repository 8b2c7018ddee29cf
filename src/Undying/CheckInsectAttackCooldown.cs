using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
	public class CheckInsectAttackCooldown : Conditional
	{
		public string attackId;

		AttackCooldown _attackCooldown;

		/// <summary>
		/// Looked up on every start; throws if the attack id is not found or the attack has no
		/// AttackCooldown.
		/// </summary>
		public override void OnStart()
		{
			_attackCooldown = GetComponent<InsectBehaviour>().FindAttack(attackId).GetComponent<AttackCooldown>();
		}

		public override TaskStatus OnUpdate()
		{
			if (_attackCooldown.IsOver)
				return TaskStatus.Success;
			return TaskStatus.Failure;
		}
	}
}
