/*
 * Homing projectile that chases a tracked transform plus an offset and hits a separate target
 * object. Init places it at the origin. Each physics step moves it speed times fixedDeltaTime
 * toward the current tracked point. It reports a hit when the step overshoots or starts within 0.2
 * of the tracked point. It is destroyed when the hit target is gone or when it travels past
 * maxDistance from the origin.
 */
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public sealed class ProjectileTargetFly : ProjectileBase
    {
        private Vector3 _origin;
        private Transform _trackTarget;
        private Vector3 _offset;
        private float _speed;
        private GameObject _hitTarget;
        private float _disappearDistance;
        private bool _hasHit;
        /// <summary>
        /// Read on every step, so the projectile follows the tracked transform as it moves.
        /// </summary>
        private Vector3 TargetPosition => _trackTarget.position + _offset;

        public void Init(WeaponBehaviour weaponBehaviour, Vector3 origin, GameObject hitTarget, Transform trackTarget, Vector3 offset, float speed, float maxDistance)
        {
            _weapon = weaponBehaviour as SlingshotBehaviour;
            _origin = origin;
            _hitTarget = hitTarget;
            _trackTarget = trackTarget;
            _offset = offset;
            _speed = speed;
            _disappearDistance = maxDistance;

            transform.position = _origin;
        }
        
        private void FixedUpdate()
        {
            if (_hasHit)
            {
                return;
            }

            if (_hitTarget == null)
            {
                OnMaxDistance();
                return;
            }

            var deltaTime = Time.fixedDeltaTime;
            var trans = transform;

            var position = trans.position;
            // fromToTarget is taken before moving and curToTarget after. A negative dot product
            // means the step carried the projectile past the point. For example, with the point 1
            // ahead and a step of 1.5, the projectile ends 0.5 beyond it.
            var fromToTarget = TargetPosition - position;
            position += fromToTarget.normalized * (_speed * deltaTime);

            var curToTarget = TargetPosition - position;
            // This measures the gap before this step's move, not after it.
            var curDistance = fromToTarget.magnitude;
            if (Vector3.Dot(fromToTarget, curToTarget) < 0 || curDistance < 0.2f)
            {
                _hasHit = true;
                // The hit position is the computed step position. If the hit target has no
                // IAttackTarget, OnHit gets null and still plays sound and destroys the
                // projectile.
                OnHit(position, _hitTarget.GetComponent<IAttackTarget>());
                return;
            }
            if (Vector3.Distance(position, _origin) > _disappearDistance)
            {
                OnMaxDistance();
                return;
            }
            
            // The transform is only updated when the step neither hit nor expired.
            trans.position = position;
        }
        
        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(_origin, _disappearDistance);
        }
        
        private void OnMaxDistance()
        {
            Destroy(gameObject);
        }
    }
}
