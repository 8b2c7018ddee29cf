/*
 * Behavior-tree action that hands the shared target to the insect attack with the given id, starts
 * it and runs until the attack reports finished. It ends the attack on exit, which lets the attack
 * enter its cooldown.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
	/// <summary>
	/// 攻击
	/// </summary>
	public class InsectAttackAction : Action
	{
		public SharedGameObject target;
		public string attackId;
		InsectAttackBase _attack;
		Animator _animator;

		public override void OnAwake()
		{
			_animator = GetComponent<Animator>();
			// The attack is looked up once at awake; if none matches, OnUpdate fails.
			_attack = GetComponent<InsectBehaviour>().FindAttack(attackId);
		}

		public override void OnStart()
		{
			if (_attack)
			{
				_attack.SetTarget(target.Value);
				_attack.AttackStart();
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (_attack == null)
				return TaskStatus.Failure;

			if (_attack.AttackFinished)
			{
				return TaskStatus.Success;
			}
			else
			{
				return TaskStatus.Running;
			}
		}

		/// <summary>
		/// OnConditionalAbort calls into the attack without a null check, unlike OnStart, OnUpdate
		/// and OnEnd.
		/// </summary>
		public override void OnEnd()
		{
			if (_attack)
				_attack.AttackEnd();
		}

		public override void OnConditionalAbort()
		{
			_attack.Abort();
		}
	}
}
