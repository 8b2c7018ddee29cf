/*
 * Applies a slingshot projectile's damage to whatever it hit. OnHit first tells Cody's IAttacker
 * hook that a hit is about to land, then CauseDamage works out the damage from the weapon's
 * factors, Cody's bonuses and the projectile's name. It also picks an optional stun time and an
 * optional slow buff. All of this is packed into one AttackDamage that is handed to the target's
 * OnDamage. Hit effects and a training-target event follow that call.
 */
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using UnityEngine;
using UnityAtoms.BaseAtoms;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Projectiles/CauseDamageHitHandler")]
    public class CauseDamageHitHandler : ProjectileHitHandlerBase
    {
        [SerializeField]
        private FloatReference baseDamage;

        [SerializeField]
        private FloatReference pushBackForce;
        
        /// <summary>
        /// FormerlySerializedAs lets values saved under the old name "stealthStunTime2" load into
        /// this field. It is used only when the target enemy is in stealth.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("stealthStunTime2")]
        private FloatReference stealthStunTime;
        
        /// <summary>
        /// Stun time used only for the random stun roll against a non-stealth enemy while Cody is
        /// sneaking.
        /// </summary>
        [SerializeField]
        private FloatReference stealthStunTime1;

        /// <summary>
        /// Returns true when there was a target to damage and false when the projectile hit nothing
        /// attackable. Nothing else happens in that case.
        /// </summary>
        public override bool OnHit(SlingshotBehaviour weapon, GameObject projectile, IAttackTarget attackTarget, Vector3 hitPos)
        {
            if (attackTarget != null)
            {
                (Service.CharacterService.GetCody() as IAttacker)?.OnPreAttackHit(new PreAttackHitInfo
                {
                    target = attackTarget
                });
                CauseDamage(weapon, projectile, attackTarget, hitPos);
                return true;
            }
            return false;
        }

        private bool CheckTargetIsDestroyed(IAttackTarget attackTarget)
        {
            // True only when the target implements IDestructible and reports Destructed. Every
            // other target counts as not destroyed.
            return attackTarget is IDestructible {Destructed: true};
        }

        private void CauseDamage(SlingshotBehaviour weapon, GameObject projectile, IAttackTarget attackTarget, Vector3 hitPos)
        {
            var cody = Service.CharacterService.GetCody();
            
            var causeWeakPoint = false;
            causeWeakPoint = CodyService.CanCauseWeakPoint;

            var weatherDamageBonus = 0.0f;
            // The weather factor is a reduction, so it enters the damage sum negated. Without a
            // weapon it stays 0.
            if(weapon != null)
                weatherDamageBonus = -weapon.WeaponWeatherDamageReducedFactor;

            var otherDamageGain = 0f;
            // The ammo type is read from substrings of the projectile object's name, so renaming a
            // projectile prefab changes which bonuses apply.
            var usingChargedAmmo = projectile.name.Contains("Charged");
            if (weapon != null)
            {
                otherDamageGain += weapon.SharpWeaponDamageIncreasedFactor;
                if (usingChargedAmmo)
                {
                    otherDamageGain += weapon.CriticalDamageIncreasedFactor;
                }

                if (projectile.name.Contains("IronAmmo"))
                {
                    otherDamageGain += weapon.AmmoDamageIncreasedFactor;
                }
            }

            var totalDamageIncrement = weatherDamageBonus + otherDamageGain;

            var baseDamageValue = baseDamage.Value;

            if (weapon != null)
            {
                // The weapon may rescale the asset's base damage. Without a weapon the raw base
                // damage is used.
                baseDamageValue = weapon.CalculateBaseDamage(baseDamage.Value);
            }
            
            // The flat bonus is added first, then two multipliers are applied. Example: base 10,
            // flat bonus 2, percent bonus 0.5, weather reduction 0.1 and sharp bonus 0.2 give an
            // increment of 0.1, so (10+2)*1.5*1.1 = 19.8.
            var finalDamage = (baseDamageValue + CodyService.AdditionalAttackPower) * (1 + CodyService.AdditionalAttackPowerPercent) * (1 + totalDamageIncrement);

            float stealthStunTimeValue = 0;
            
            // Only enemies can be stunned. A stealth enemy is stunned only if Cody has that
            // ability. A visible enemy is stunned only when Cody is sneaking and the random roll
            // in [0,1) falls below his chance. Every other case leaves the stun time at 0.
            if (attackTarget is IEnemyController enemy)
            {
                if (enemy.IsStealth)
                {
                    if (CodyService.StealthAttackCauseStun)
                    {
                        stealthStunTimeValue = stealthStunTime;
                    }
                }
                else if(cody.IsSneaking && UnityEngine.Random.Range(0f, 1f) < CodyService.AttackStunPossibilityWhenSneaking)
                {
                    stealthStunTimeValue = stealthStunTime1;
                }
            }
            
            var buffs = new List<CharacterBuffBase>();
            
            var causesSlow = projectile.name.Contains("Snowball");
            // Snowballs always slow the target. Any other projectile slows it only when the random
            // roll falls below Cody's slow chance. The buff lasts 1200 in the buff's own
            // remainTime units.
            if(causesSlow || UnityEngine.Random.Range(0f, 1f) < CodyService.AttackSlowEnemyPossibility)
            {
                buffs.Add(new ReduceMovementSpeedBuff
                {
                    BuffSource = "CodyAttack",
                    BuffSourceType = BuffSourceType.CharacterFunction,
                    remainTime = 20*60
                });
            }

            var attacker = cody as IAttacker;
            var attackDamage = new AttackDamage(attacker, hitPos, finalDamage);
            // A hit makes the target hate Cody unless Cody is sneaking and silent.
            attackDamage.AddHatred = !CodyService.IsSneakAndSilent();
            // This call is where the push-back force is supplied, together with the same attacker,
            // position and damage.
            attackDamage.SetAttackDamage(
                attacker, 
                hitPos, 
                finalDamage,
                pushBackForce);
            
            // Vector3.one is kept only when Cody is not an IAttacker. Otherwise the direction runs
            // from Cody to the hit point and is not normalised.
            var impactDirection = Vector3.one;
            if (attacker != null)
            {
                impactDirection = hitPos - cody.Position;
            }
            
            attackDamage.SetSubInfo(AttackEffectType.ShotDown, hitPos, impactDirection);
            attackDamage.Set_StealthStun(stealthStunTimeValue);
            attackDamage.Set_CauseWeakPoint(causeWeakPoint);
            attackDamage.SetNotKillButPutDown(false);

            foreach (var characterBuffBase in buffs)
            {
                attackDamage.WithBuff(characterBuffBase);
            }
            
            attackTarget.OnDamage(attackDamage);
            
            if (causesSlow)
            {
                Service.FXService.CreateFX("P_VFX_Gameplay_Snowball_Hit", hitPos);
            }
            else
            {
                Service.FXService.CreateAttackFX(AttackEffectType.Shoot, AttackTargetType.Enemy, hitPos);
            }

            // Hits on training targets and destroyable actors also raise the training-target
            // event, after the damage and effects.
            if (attackTarget is ShotTrainTargetBehaviour or DestroyableActorBehaviour)
            {
                Service.EventService.TriggerCodyAttackTrainTargetEvent();
            }
        }
    }
}
