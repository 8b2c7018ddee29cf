/*
 * Flies a venom projectile from _startPos to _endPos along a raised curve at Speed, and either
 * outcome destroys the object. Touching a hurt box deals the damage set through SetDamage, runs
 * the hit callback and explodes. Reaching the end runs the ground callback. FireProjectile stores
 * both callbacks and restarts the flight coroutine, so a second call cancels the flight already
 * running.
 */
using System.Collections;
using FMODUnity;
using Undying.Service;
using Undying.Sound;
using UnityEngine;

namespace Undying
{
    public class ProjectileItem_Venom : ProjectileItem_Base
    {
        [SerializeField]
        private float _hitDamage;

        [SerializeField]
        private float _hitPower;
        
        [SerializeField]
        private AttackEffectType _atkType;

        
        [SerializeField]
        private string flyEventId;

        [SerializeField]
        private string explosionEventId;
        
        Coroutine _coroutine;

        public override void FireProjectile(System.Action hitAction, System.Action hitGroundAction)
        {
            _hitPlayerAction = hitAction;
            _hitGroundAction = hitGroundAction;
            StopFly();
            _coroutine = StartCoroutine(Fly());
        }
        public override void SetDamage(float damageValue, float pushBackForce)
        {
            _hitDamage = damageValue;
            _hitPower = pushBackForce;
        }
        IEnumerator Fly()
        {
            // Arc height is half the straight distance, clamped to 0.1..6. Flight time is distance
            // over Speed, so 8 m at Speed 4 takes 2 s.
            float height = Vector3.Distance(_startPos, _endPos) / 2f;
            height = Mathf.Clamp(height, 0.1f, 6f);
            Vector3 startPos = _startPos;
            transform.position = _startPos;
            Vector3 midP = (_startPos + _endPos) * 0.5f + Vector3.up * height; //控制點
            float speed = Speed;
            float distance = Vector3.Distance(_startPos, _endPos);
            float totalFlyTime = distance / speed;
            FXService.CreateAnyFX(this.prefab_flash, _startPos);
            SoundPlayer.PlayOneShot(flyEventId, _startPos);

            // Stepped by frame time, so the number of samples varies with frame rate. The loop
            // stops before t reaches totalFlyTime, and HitGround follows without moving to
            // _endPos.
            for (float t = 0; t < totalFlyTime; t += Time.deltaTime)
            {
                transform.position = GetBezierPoint(t / totalFlyTime, _startPos, midP, _endPos);
                yield return null;
            }

            HitGround();
        }
        void StopFly()
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }
        }

        /// <summary>
        /// offset raises only the hit effect; the sound plays at the unraised position.
        /// </summary>
        void Explosion(float offset = 0)
        {
            _hitPlayerAction?.Invoke();
            SoundPlayer.PlayOneShot(explosionEventId, transform.position);
            FXService.CreateAnyFX(prefab_hit, transform.position + new Vector3(0, offset, 0));
            // Unparents each non-null object in Detached, so the Destroy below does not remove
            // them along with this object.
            foreach (var go in Detached)
            {
                if (go != null)
                {
                    go.transform.parent = null;
                }
            }
            Destroy(gameObject);
        }

        void HitGround()
        {
            _hitGroundAction?.Invoke();
            Destroy(gameObject);
        }

        // eye自己開啟collider發現自己在collider裡面就會觸發ontriggerenter
        private void OnTriggerEnter(Collider other)
        {
            if (!other.gameObject.TryGetComponent(out IHurtBox targetHitBox))
            {
                return;
            }

            IAttackTarget target = null;
            if(targetHitBox is IHurtBoxOld oldBox)
            {
                var owner = oldBox.GetDetector.Owner;

            
                if (owner is MonoBehaviour monoBehaviour && monoBehaviour.gameObject == _atker.Entity)
                {
                    return;
                }
                target = owner;

            }
            else if(targetHitBox.Owner is IAttackTarget attackTarget)
            {
                // New-style hurt boxes owned by the attacker are skipped as well.
                if (_atker == attackTarget)
                {
                    return;
                }
                target = attackTarget;
            }
            if (target != null)
            {
                AttackDamage atkDmg = new AttackDamage(_atker, _startPos, _hitDamage);
                atkDmg.SetAttackDamage(_atker, _startPos, _hitDamage, _hitPower);
                var startPos = transform.position;
                var effectPos = startPos + new Vector3(0, 1, 0);
                var dir = target.Position - startPos;

                atkDmg.SetSubInfo(_atkType, effectPos, dir, target.Entity.transform);
                target.OnDamage(atkDmg);
                // Damage is applied first; then Explosion runs the hit callback and destroys the
                // object.
                Explosion();
                return;
            }
        }
    }
}
