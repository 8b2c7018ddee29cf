/*
 * Shared hit resolution for slingshot projectiles whose movement lives in subclasses. A subclass
 * calls OnHit once with the hit point and the target, or null for plain geometry. OnHit runs every
 * handler on the attached ProjectileHitHandlerContainer. If any handler reports an effective hit,
 * it logs it, applies the optional buff and raises OnHitEvent. Whatever the outcome, it then plays
 * a hit sound chosen from the target type and projectile name, destroys the projectile and spawns
 * a direct-hit effect.
 */
using System;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using SF;
using Undying.Sound;
using Undying.UI;

namespace Undying
{
    public abstract class ProjectileBase : MonoBehaviour
    {
        /// <summary>
        /// Raised only for hits that at least one handler judged effective.
        /// </summary>
        public event Action<IAttackTarget, Vector3> OnHitEvent;
        /// <summary>
        /// Set through WithBuff before the hit. The same instance is handed to AddBuff on the
        /// target.
        /// </summary>
        private IBuff _buff;
        /// <summary>
        /// Filled by subclass Init methods. It is null when the weapon is not a SlingshotBehaviour.
        /// </summary>
        protected SlingshotBehaviour _weapon;

        public void WithBuff(IBuff buffInstance)
        {
            _buff = buffInstance;
        }

        protected void OnHit(Vector3 hitPos, IAttackTarget attackTarget)
        {
            if (attackTarget != null && attackTarget.CanBeAttack)
            {
                bool anyEffective = false;
                // The projectile prefab needs this component. Every handler runs, even after an
                // earlier one has already returned true.
                var handlerContainer = GetComponent<ProjectileHitHandlerContainer>();
                foreach (var handle in handlerContainer.HitHandlers)
                {
                    if (handle.OnHit(_weapon, gameObject, attackTarget, hitPos))
                    {
                        anyEffective = true;
                    }
                }


                if (anyEffective)
                {
                    LogService.Log("有效击中目标:" + attackTarget.Entity.name, LogLabelType.Battle);
                    if (_buff != null)
                    {
                        if (attackTarget is IBuffOwner owner)
                        {
                            owner.AddBuff(_buff);
                        }
                    }

                    OnHitEvent?.Invoke(attackTarget, hitPos);
                }
            }

            // A projectile whose GameObject name contains "Charged" counts as a critical hit for
            // sound and camera shake.
            var isCritical = gameObject.name.Contains("Charged");
            // With a null target every type test is false, so geometry hits always use the object
            // sounds.
            var isFresh =
                attackTarget is ICharacter ||
                attackTarget is InsectBehaviour ||
                attackTarget is Undying.Animal.RavenBehaviour ||
                attackTarget is Undying.Animal.RabbitBehaviour ||
                attackTarget is EvilVineBehaviour;

            var isCustomizeSound = false;
            ICustomizeAttackedSound CustmoizeSound = null;

            if(attackTarget is ICustomizeAttackedSound)
            {
                isCustomizeSound = true;
                CustmoizeSound = attackTarget as ICustomizeAttackedSound;
            }
            PlayHitSFX(isCritical: isCritical, isFresh: isFresh, isCustomizeSound: isCustomizeSound , CustmoizeSound);

            // Unity defers Destroy until the end of the frame, so the effect call below still
            // runs.
            Destroy(gameObject);

            FXService.CreateAttackFX(AttackEffectType.DirectHit, AttackTargetType.None, hitPos);
        }

        private void PlayHitSFX(bool isCritical, bool isFresh, bool isCustomizeSound,  ICustomizeAttackedSound CustmoizeSound)
        {
            // Fresh targets get the HitFresh event. Otherwise a target with a non-empty custom
            // event name uses that, and any other target gets HitObject. Critical hits use the
            // Crit variants and also shake the camera.
            if (isCritical)
            {
                SoundPlayer.PlayOneShot(isFresh ?
                "event:/SFX/Weapons/Hit/HitFresh/HitFresh_Crit" :
                isCustomizeSound ? (string.IsNullOrEmpty(CustmoizeSound.SoundEventName) ?
                "event:/SFX/Weapons/Hit/HitObject/HitObject_Crit" : CustmoizeSound.SoundEventName)
                : "event:/SFX/Weapons/Hit/HitObject/HitObject_Crit", transform.position);

                CameraService.CameraShake_Crit();
            }
            else
            {
                SoundPlayer.PlayOneShot(isFresh ?
                "event:/SFX/Weapons/Hit/HitFresh/HitFresh" :
                isCustomizeSound ? (string.IsNullOrEmpty(CustmoizeSound.SoundEventName) ?
                "event:/SFX/Weapons/Hit/HitObject/HitObject" : CustmoizeSound.SoundEventName)
                : "event:/SFX/Weapons/Hit/HitObject/HitObject", transform.position);
            }

            // Runs for any target that supplies custom sounds, even when the handlers found the
            // hit ineffective.
            if (CustmoizeSound != null)
            {
                CustmoizeSound.SearchTargetController.EnableHatredWithDuration(1f);
            }
        }
    }
}
