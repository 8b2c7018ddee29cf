/*
 * Applies a one-target attack to whatever target the passed damage already names. It adds blind
 * and slow-down effects, scaled damage and push-back, and reports a kill for the main player when
 * the target's health drops to 0 or below.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.Service;
using UnityEngine;

namespace Undying {
	public class TriggerAtk_Single : MonoBehaviour,ITriggerAttack {

		[SerializeField] float damage = 10f;
		[SerializeField] float pushBackForce = 10f;

		[Header("SpeEffect")]
		[SerializeField] float time_blind;
		[SerializeField] float time_slowDown;
		[SerializeField] float rate_slowDown = 1f;
		
		[Header("Base")]
		[SerializeField] string fxName;
		
		private IAttackDamage _damageCache;
		/// <summary>
		/// Both multipliers default to 0, so they must be set before a trigger; otherwise the hit
		/// deals no damage and the slow-down lasts no time.
		/// </summary>
		private float slowDownDurationMultiplier;
		private float damageMultiplier;
		
		
		public AttackerType GetAttackerType => AttackerType.Systemic;
		public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo) {
			
		}

		public void HandleAttack(IAttackTarget attackTarget) {
		}

		public Transform GetTransform() {
			return transform;
		}

		public GameObject Entity => gameObject;
		public string GetAttackerId => gameObject.name;
		
		public void SetSlowDownDurationMultiplier(float value) {
			slowDownDurationMultiplier = value;
		}

		public void SetDamageMultiplier(float value) {
			damageMultiplier = value;
		}

		public void TriggerAttack(IAttackDamage attackDamage) {
			TriggerSingleAtk(attackDamage);
		}

		private void TriggerSingleAtk(IAttackDamage atkDamage) {
			IAttackTarget target = atkDamage.AttackTarget;
			// Damage without a target does nothing.
			if (target == null) {
				return;
			}
			
			AttackDamage _atkDamage = atkDamage as AttackDamage;
			Vector3 HitPos = target.Position + new Vector3(0,1,0);
			Vector3 AtkNormal = target.Position - _atkDamage.FromPosition;
			_atkDamage.SetSubInfo(AttackEffectType.Normal, HitPos, AtkNormal);
			
			if (time_blind > 0 && target is IBlindable blindable) {
				blindable.Blind(time_blind);
			}
			
			if(target is IEnemyController controller && time_slowDown > 0) {
				controller.GetEffectStateController.SetSlowDown(time_slowDown * slowDownDurationMultiplier, rate_slowDown);
			}
			
			// For example, a base of 10 with multiplier 1.5 deals 15.
			_atkDamage.SetDamage(damage * damageMultiplier);
			_atkDamage.SetPushBackForce(pushBackForce);
			target.OnDamage(_atkDamage);

			if (target is ICharacter character && character.Hp <= 0) {
				PlayerAttackAndKillEventService.HandlePlayerKillEvent(CharacterService.GetMainPlayer(), target.Entity);
			}
		}
		
	}
}
