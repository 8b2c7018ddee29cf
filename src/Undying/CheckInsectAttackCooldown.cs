using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
	public class CheckInsectAttackCooldown : Conditional
	{
		public string attackId;

		AttackCooldown _attackCooldown;

		/// <summary>
		/// Looked up on every start; with no attack of that id, or none with an AttackCooldown, the
		/// check fails.
		/// </summary>
		public override void OnStart()
		{
			var attack = GetComponent<InsectBehaviour>().FindAttack(attackId);
			_attackCooldown = attack ? attack.GetComponent<AttackCooldown>() : null;
		}

		public override TaskStatus OnUpdate()
		{
			if (_attackCooldown == null)
				return TaskStatus.Failure;
			if (_attackCooldown.IsOver)
				return TaskStatus.Success;
			return TaskStatus.Failure;
		}
	}
}
