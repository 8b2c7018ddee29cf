/*
 * Deals an area attack. TriggerAttack stores the damage, turns on a detector sphere for 0.3
 * seconds, and plays the configured effect and sound. Each hurt box the detector reports goes
 * through OnAttack, which filters targets and fills in hit details. HandleAttack then applies
 * blind, slow-down and scaled damage, and reports kills for the main player. Callers set the
 * attacker, damage multiplier, radius multiplier and slice chance before triggering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying {
	public class TriggerAtk_Explosion : MonoBehaviour, ITriggerAttack, DetectorUser {
		
		[SerializeField] float exploRange = 3f;
		[SerializeField] float damage = 10f;
		[SerializeField] float pushBackForce = 10f;

		[Header("SpeEffect")]
		[SerializeField] float time_blind;

		[SerializeField] float time_slowDown;
		[SerializeField] float damageMultiOnOther = 1f;
		[SerializeField] float rate_slowDown = 1f;
		
		[SerializeField] Detector _attackDetector;
		[Header("Base")]
		[SerializeField] string fxName;
		[SerializeField] string soundEffect;
		
		[SerializeField] bool canAttackPlayer = true;
		
		/// <summary>
		/// The sphere radius captured in Awake lets radius multipliers scale from the original
		/// instead of compounding: radius 2 with multiplier 1.5 gives 3 on every call.
		/// </summary>
		private float _originRadius;
		private float _damageMultiplier = 1f;
		private IAttackDamage _damageCache;
		private IAttacker _attacker;
		private float sliceProbability;
		
		private void Awake() {
			_attackDetector.SetDetectorUser(this);
			_originRadius = _attackDetector.GetComponent<SphereCollider>().radius;
		}

		public void SetAttacker(IAttacker attacker) {
			_attacker = attacker;
		}

		public void SetDamageMultiplier(float damageMultiplier) {
			_damageMultiplier = damageMultiplier;
		}

		public void SetRadiusMultiplier(float radiusMultiplier) {
			_attackDetector.GetComponent<SphereCollider>().radius = _originRadius * radiusMultiplier;
		}

		public void TriggerAttack(IAttackDamage attackDamage) {
			_damageCache = attackDamage;
			_attackDetector.gameObject.SetActive(true);
			if (!string.IsNullOrEmpty(fxName)) {
				FXService.CreateAnyFX(fxName, transform.position, null);
			}
			if (!string.IsNullOrEmpty(soundEffect)) {
				SoundService.PlaySFX3DOneShot(soundEffect, transform.position);
			}
			// Hits can only arrive while the detector object is active.
			StartCoroutine(IE_DelayClose(0.3f));
		}

		/// <summary>
		/// Builds damage from the configured base value and the stored attacker.
		/// </summary>
		public void TriggerAttack() {
			TriggerAttack(new AttackDamage(_attacker, transform.position, damage));
		}

		IEnumerator IE_DelayClose(float time) {
			yield return new WaitForSeconds(time);
			_attackDetector.gameObject.SetActive(false);
		}

		private void HandleAttack (IAttackTarget attackTarget)
		{
			var damageCopy = _damageCache as AttackDamage;
			// The slice is rolled per target; with probability 0 no target is sliced.
			_damageCache.Slice = Random.Range(0, 1f) < sliceProbability;
			damageCopy.SetDamage(damage);
			Vector3 targetPos = attackTarget.Entity.transform.position;
			Vector3 hitPos = targetPos + new Vector3(0 , 1 , 0); 
			Vector3 normal = targetPos - damageCopy.FromPosition;
			damageCopy.SetSubInfo(AttackEffectType.Normal, hitPos, normal);

			if (time_blind > 0 && attackTarget is IBlindable blindable) {
				blindable.Blind(time_blind);
			}

			if(attackTarget is IEnemyController controller && time_slowDown > 0) {
				controller.GetEffectStateController.SetSlowDown(time_slowDown, rate_slowDown);
			}

			// Creature types get the extra damageMultiOnOther factor, so base 10, factor 1 and
			// multiplier 1.5 give 15. Other targets get 10 times 1.5 only.
			switch (attackTarget.AttackTargetType)
			{
				case AttackTargetType.Zombie:
				case AttackTargetType.Humanoid:
				case AttackTargetType.Animal:
				case AttackTargetType.Boss_Big:
				case AttackTargetType.Boss_Huge:
					damageCopy.SetDamage(damage * damageMultiOnOther * _damageMultiplier);
					damageCopy.SetPushBackForce(pushBackForce);
					attackTarget.OnDamage(damageCopy);
					break;
				default:
					damageCopy.SetDamage(damage * _damageMultiplier);
					damageCopy.SetPushBackForce(pushBackForce);
					attackTarget.OnDamage(damageCopy);
					break;
			}
			
			// Kills are credited to the main player, whoever the attacker is.
			if (attackTarget is ILife life && life.Hp <= 0) {
				PlayerAttackAndKillEventService.HandlePlayerKillEvent(CharacterService.GetMainPlayer(), attackTarget.Entity);
			}
		}

		public void OnAttack(IHurtBox hurtBox)
		{
			// Without an attacker set through SetAttacker, every hit is ignored.
			if(_attacker == null){return;}
			
			IAttackTarget atkTarget = null;
			if (hurtBox.Owner is IAttackTarget el)
			{
				atkTarget = el;
			}
			if (atkTarget != null)
			{
				if(!canAttackPlayer && atkTarget is IPlayer)
				{
					return;
				}
				if (atkTarget is NPCController npc && NPCService.CheckIsFriendNpc(npc)) {
					return;
				}
				// The cached damage object is shared across targets, so its target and hit
				// position are rewritten for each hurt box.
				if (_damageCache is AttackDamage atkDamage) {
					atkDamage.SetAttackTarget(atkTarget);
					atkDamage.SetDamage(damage);
					Vector3 targetPos = atkTarget.Entity.transform.position;
					Vector3 hitPos = targetPos + new Vector3(0, 1f, 0);
					Vector3 normal = targetPos - atkDamage.FromPosition;
					atkDamage.SetSubInfo(AttackEffectType.Normal, hitPos, normal);
				}
				HandleAttack(atkTarget);
			}
		}

		public void OnRaycastHit(IHurtBox hurtBox, RaycastHit info) {
			
		}

		public void SetSliceProbability(float value) {
			sliceProbability = value;
		}
	}
}
