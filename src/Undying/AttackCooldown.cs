/*
 * MonoBehaviour wrapper that advances a Cooldown by frame time on every Update and lets callers
 * restart it or ask whether it is over.
 */
using UnityEngine;

namespace Undying
{
	public class AttackCooldown : MonoBehaviour
	{
		[SerializeField]
		float cooldownTime = 5;

		private Cooldown _cooldown;

		public float CooldownRemainTime => _cooldown == null ? 0 : _cooldown.RemainTime;

		public bool IsOver => _cooldown.IsOver;

		private void Awake()
		{
			_cooldown = new Cooldown(cooldownTime);
		}

		private void Update()
		{
			_cooldown.OverTime(Time.deltaTime);
		}

		public void EnterCooldown()
		{
			_cooldown.EnterCooldown();
		}
	}
}
