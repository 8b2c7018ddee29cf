/*
 * Base for insect attacks: AttackStart and AttackEnd toggle the attacking flag, and ending also
 * restarts an AttackCooldown on the same object if one is present. Subclasses override finishing,
 * aborting and targeting.
 */
using UnityEngine;

namespace Undying
{
	public abstract class InsectAttackBase : MonoBehaviour
	{
		[SerializeField]
		private string id;

		protected bool _attacking;

		public string AttackId => id;

		public virtual bool AttackFinished => false;

		protected virtual void Start() { }

		public virtual void AttackStart()
		{
			_attacking = true;
		}

		public virtual void AttackEnd()
		{
			_attacking = false;
			if (TryGetComponent<AttackCooldown>(out var cooldown))
			{
				cooldown.EnterCooldown();
			}
		}

		public virtual void Abort()
		{

		}

		public virtual void SetTarget(GameObject target)
		{

		}
	}
}
