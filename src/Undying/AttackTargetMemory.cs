/*
 * Remembers the last attack target and forgets it in FixedUpdate once the target no longer exists,
 * or once it has stayed more than 5 units away for over a second of physics time.
 */
using UnityEngine;

namespace Undying
{
	/// <summary>
	/// 攻击目标记忆系统
	/// </summary>
	public class AttackTargetMemory : MonoBehaviour
	{
		public IAttackTarget LastAttackTarget { get; private set; }
		float outRangeTime;

		public float Distance => LastAttackTarget == null ? 0 : Vector3.Distance(transform.position, LastAttackTarget.Position);

		public void SetMemoryAttackTarget(IAttackTarget attackTarget)
		{
			if (attackTarget == null)
				return;

			LastAttackTarget = attackTarget;
			outRangeTime = 0;
		}

		private void FixedUpdate()
		{
			if (LastAttackTarget != null)
			{
				if (!LastAttackTarget.IsExist())
				{
					LastAttackTarget = null;
					return;
				}

				var dis = Vector3.Distance(transform.position, LastAttackTarget.Position);
				if (dis > 5)
				{
					outRangeTime += Time.fixedDeltaTime;
				}
				else
				{
					outRangeTime = 0;
				}

				// outRangeTime resets whenever the target comes back within 5 units, so only
				// continuous absence counts.
				if (outRangeTime > 1)
				{
					LastAttackTarget = null;
				}
			}
		}
	}
}
