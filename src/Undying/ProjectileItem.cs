/*
 * Fires an arcing spit projectile for an enemy. FireProjectile offsets the start point and plays
 * the flash and spit sound, then a coroutine carries the object toward a target at the shooter's
 * height. Hitting a hurt box owned by anything other than the shooter deals scaled weapon damage
 * and explodes. Hitting a target-layer collider, or finishing the arc, also explodes. Explosion
 * plays the hit sound and effect, unparents the detached objects so they outlive the projectile,
 * and destroys it.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using Undying.GameCharacter;
using Undying.Service;
using Undying.Sound;

namespace Undying
{
    public class ProjectileItem : ProjectileItem_Base
    {
        private Vector3 startPos;
        [SerializeField]
        float _offsetY;
        [SerializeField]
        float _offsetMultiForward;

        public override void FireProjectile(ICharacter _user,EnemyWeaponData _weaponData, Vector3 _startPos, Vector3 _dir, float _distance)
        {
            user = _user;
            // Example: _offsetY 1 and _offsetMultiForward 0.5, with the user facing +z, move the
            // start by (0, 1, 0.5).
            Vector3 offset = new Vector3(0, _offsetY, 0) + _user.GetTransform().forward * _offsetMultiForward;
            startPos = transform.position =  _startPos + offset;
            weaponData= _weaponData;

            FXService.CreateAnyFX(prefab_flash, startPos, null);
            SoundPlayer.PlayOneShot("event:/SFX/Zombie/Zombie Spit", startPos);
            StartCoroutine(ProjectileCurve(startPos, _dir, _distance));
        }

        private IEnumerator ProjectileCurve(Vector3 _startPos, Vector3 _dir, float _distance)
        {
            Vector3 startPos = _startPos;
            Vector3 targetPos = _startPos + _dir * _distance;
            // The end point is dropped to the shooter's current transform height, so the arc ends
            // level with the shooter.
            targetPos.y = user.GetTransform().position.y;
            float t = 0;
            while (t < 1)
            {
                Vector3 linePos = Vector3.Lerp(startPos, targetPos, t);
                // Horizontal motion is linear, but height falls with t squared, giving a parabola
                // that starts flat; start y 2, target y 0 and t 0.5 give y 1.5.
                linePos.y = startPos.y - (startPos.y - targetPos.y) * t * t;
                this.transform.position = linePos;
                yield return null;
                // t advances by Speed per second, so a flight lasts about 1/Speed seconds whatever
                // the distance; a Speed of 3.5 gives roughly 0.29 s.
                t += Time.deltaTime * Speed;
            }
            transform.position = targetPos;
            Explosion(1);
        }

        //子弹碰到物体  播放特效，销毁
        private void OnTriggerEnter(Collider other)
        {
            // Trigger colliders are ignored unless they are on layer 10, 20 or 27; non-trigger
            // colliders always go on to the checks below.
            if (other.isTrigger)
            {
                int layerIndex = other.gameObject.layer;
                if(layerIndex != 10 && layerIndex != 20 && layerIndex != 27){
                    return;
                }
            }

            if(other.gameObject.TryGetComponent(out IHurtBox hurtBox))
            {
                IAttackTarget target = null;
                if (hurtBox is IHurtBoxOld hurtBoxDispacher)
                {
                    var owner = hurtBoxDispacher.GetDetector.Owner;
                    // An old-style hurt box owned by the shooter's own entity is skipped entirely,
                    // with no damage and no explosion, so the projectile keeps flying.
                    if ((owner as MonoBehaviour)?.gameObject == (user as ILife).Entity)
                    {
                        return;
                    }
                    target = owner;
                }
                else
                {
                    target = hurtBox.Owner;
                }

                if (target != null)
                {
                    // Damage is the weapon's base attack times the zombie damage multiplier; 10 ×
                    // 1.5 gives 15.
                    var damage = weaponData.BaseAtk * ZombieService.GetDamageMultiplier();
                    AttackDamage attackDamage = new AttackDamage(user as IAttacker,startPos,damage);
                    
                    attackDamage.SetAttackDamage(user as IAttacker,startPos, damage, weaponData.Power);
                    var pos = transform.position;

                    var center = pos + new Vector3(0, 1, 0);
                    // The velocity points from the projectile to the target, not along the flight
                    // path.
                    var velocity = target.Position - pos;
                    attackDamage.SetSubInfo(weaponData._attackEffectType, center, velocity, target.Entity.transform);
                    target.OnDamage(attackDamage);
                    Explosion();
                    return;
                }


            }

            // Hits that are not hurt boxes, and hurt boxes with no owner, explode only on a
            // target-layer collider.
            if (((1 << other.gameObject.layer) & targetLayer) == 0)
                return;
            Explosion();
        }

        /// <summary>
        /// offset only raises the hit effect; finishing the arc passes 1.
        /// </summary>
        private void Explosion(float offset = 0)
        {
            SoundPlayer.PlayOneShot("event:/SFX/Zombie/Zombie Spit Hit", transform.position);
            
            FXService.CreateAnyFX(prefab_hit, transform.position + new Vector3(0, offset, 0), null);

            foreach (var detachedItem in Detached)
            {
                if(detachedItem != null) detachedItem.transform.parent = null;
            }
            Destroy(gameObject);
        }
    }
}
