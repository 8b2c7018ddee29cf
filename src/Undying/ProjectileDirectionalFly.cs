/*
 * Moves a projectile in a straight line and resolves its first contact. Init stores the weapon,
 * origin and a velocity built from the normalized direction and the speed. StartFly then places
 * the projectile at the origin. Each physics step moves it by velocity times fixedDeltaTime and
 * destroys it once it is more than 10 units from the origin. It also tests a 0.1-radius sphere
 * against four layers and hands any contact to OnHit.
 */
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class ProjectileDirectionalFly : ProjectileBase
    {
        private LayerMask _hitLayerMask;
        private Vector3 _origin;
        private Vector3 _direction;
        private float _speed;
        private Vector3 _velocity;

        private Collider[] _overlapResults;
        private bool _hasHit;

        void Awake()
        {
            _hitLayerMask = LayerMask.GetMask(
                "Enemy",
                "Actor", 
                "Default", 
                "Obstacle");
            // A one-slot buffer means each physics step looks at no more than one overlapping
            // collider.
            _overlapResults = new Collider[1];
        }
        
        public void Init(WeaponBehaviour weaponBehaviour, Vector3 origin, Vector3 direction, float speed)
        {
            _weapon = weaponBehaviour as SlingshotBehaviour;
            _origin = origin;
            _direction = direction.normalized;
            _speed = speed;
            _velocity = _direction * _speed;
            // Clearing the flag lets a reused instance fly again after Init.
            _hasHit = false;
        }

        public void StartFly()
        {
            transform.position = _origin;
        }

        private void FixedUpdate()
        {
            if (_hasHit)
            {
                return;
            }

            var deltaTime = Time.fixedDeltaTime;
            var trans = transform;

            var position = trans.position;
            position += _velocity * deltaTime;
            trans.position = position;

            // With speed 20 and a fixedDeltaTime of 0.02, the projectile moves 0.4 per step and
            // passes 10 units on step 26. Destroy is deferred, so that step's overlap test still
            // runs.
            if ((position - _origin).magnitude > 10.0f)
            {
                Destroy(gameObject);
            }

            if (Physics.OverlapSphereNonAlloc(transform.position, 0.1f, _overlapResults, _hitLayerMask.value) > 0)
            {
                foreach (var collider in _overlapResults)
                {
                    // Colliders that map to an attack target hit that target. Solid colliders
                    // without a target count as a geometry hit with null. Trigger colliders
                    // without a target are ignored, and flight goes on.
                    var target = DamageService.GetAttackTarget(collider.gameObject);
                    if (target != null)
                    {
                        var hitPos = transform.position;
                        // Setting the flag before OnHit makes later physics steps return at once.
                        _hasHit = true;
                        OnHit(hitPos, target);
                    }
                    else if(!collider.isTrigger)
                    {
                        var hitPos = transform.position; 
                        _hasHit = true;
                        OnHit(hitPos, null);
                    }
                }
            }
        }
    }
}
