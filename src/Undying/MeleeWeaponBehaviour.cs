/*
 * Detects melee hits in two ways. Animation events switch a collider on for the swing, and each
 * frame a raycast from the last position to the current one catches hurt boxes passed over between
 * frames. Both paths go through HandleCollider, which filters by the hurt-box layer mask and the
 * ignored layers. It reports a hurt box to OnHurtBoxFirstHit only when the box is newly added to
 * the hit set. EnableHitBox resets the tracked positions to the weapon's current spot, and the
 * collider starts disabled in OnStart.
 */
using System;
using Cinemachine;
using UnityEngine;
using Undying.Item;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Undying
{
    /// <summary>
    /// 近战武器
    /// </summary>
    public class MeleeWeaponBehaviour : ItemBoundWeaponBehaviour, IHitBox
    {
        [SerializeField] private bool alwaysDrawGizmos;
        /// <summary>
        /// Uses a MeleeWeaponAttackDirection component on the same object when one is present,
        /// otherwise the weapon's own forward.
        /// </summary>
        public Vector3 AttackDirection
        {
            get
            {
                if (TryGetComponent<MeleeWeaponAttackDirection>(out var result))
                {
                    return result.AttackDirection;
                }
                return transform.forward;
            }
        }
        
        public Vector3 HitBackDirection
        {
            get
            {
                // Without an owner the weapon's forward is used; otherwise knockback follows the
                // owner's facing, not the blade's.
                if (Owner == null)
                    return transform.forward;
                return Owner.transform.forward;
            }
        }
        
        protected override void OnAwake()
        {
            base.OnAwake();
            // 自身添加刚体组件 需要设置为 kinematic 才会有碰撞信息
            if (GetComponent<Rigidbody>() == null)
            {
                var rb = gameObject.AddComponent<Rigidbody>();
                // Kinematic, so the body follows the animated transform and physics forces don't
                // move it.
                rb.isKinematic = true;
            }
        }

        private Collider _collider;

        protected override void OnStart()
        {
            base.OnStart();
            _collider = GetComponent<Collider>();
            if (_collider != null)
            {
                // Stays off until an attack enables it, so an idle weapon registers no trigger
                // hits.
                _collider.enabled = false;
            }

        }

        public override void AttackStart()
        {
            base.AttackStart();
            _lastFramePos = transform.position;
        }

        private Vector3 _lastFramePos;
        private Vector3 _currentFramePos;
        protected override void Update()
        {
            base.Update();
            if (_collider != null && _collider.enabled)
            {
                // Shifting the positions each frame makes the sweep cover exactly the movement
                // since the previous frame, or since EnableHitBox on the first frame.
                _lastFramePos = _currentFramePos;
                _currentFramePos = transform.position;
                var deltaPos = _currentFramePos - _lastFramePos;
                var distance = deltaPos.magnitude;
                // Skips nearly stationary frames, which also avoids normalizing a zero vector.
                if (distance < 0.0001f)
                {
                    return;
                }
                // 以射线方式进行补偿碰撞
                var ray = new Ray()
                {
                    origin = _lastFramePos,
                    direction = deltaPos.normalized
                };
                // RaycastNonAlloc fills the _result buffer and returns at most its length, so
                // extra hits in a long sweep are dropped.
                var count = Physics.RaycastNonAlloc(ray, _result, distance, _hurtBoxLayerMask);
                bool hitSuccess = false;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (HandleCollider(_result[i].collider))
                        {
                            if(debug)
                                Debug.Log("补偿命中", gameObject);
                            hitSuccess = true;
                        }
                    }
                }

                // Editor debug line, red when the sweep hit something, shown for 0.1 s.
                Debug.DrawLine(_currentFramePos,_lastFramePos,hitSuccess ? Color.red : Color.white,0.1f);
                
            }

        }

        private void OnTriggerEnter(Collider other)
        {
            if (debug)
            {
                Debug.Log($"OnTriggerEnter:{other}");
            }
            HandleCollider(other);
        }

        private void OnDrawGizmos()
        {
            if (_collider == null)
            {
                return;
            }

            if (alwaysDrawGizmos || _collider.enabled)
            {
                if (_collider is BoxCollider boxCollider)
                {
                    // Only box colliders are drawn, placed at the collider's center and size in
                    // the weapon's space.
                    Popcron.Gizmos.Cube(transform.TransformPoint(boxCollider.center),boxCollider.transform.rotation ,boxCollider.size );
                }
            }
        }

        private bool HandleCollider(Collider other)
        {
            // Bit test against the mask: a collider on layer 9 checks bit 1 << 9 = 512.
            if ((_hurtBoxLayerMask.value & (1 << other.gameObject.layer)) > 0)
            {
                foreach (var layer in _ignoreLayer)
                {
                    // Check if the collider belongs to a layer that should be ignored
                    if (other.gameObject.layer == layer)
                    {
                        return false; // Exit the function without processing
                    }
                }
                if (other.TryGetComponent<IHurtBox>(out var hurtBox))
                {
                    // Add returns false for a hurt box already in the set, so a box seen by both
                    // the trigger and the raycast is reported once.
                    if (_hurtBoxes.Add(hurtBox))
                    {
                        OnHurtBoxFirstHit(hurtBox);
                        return true;
                    }
                    
                }
            }

            return false;
        }

        public void EnableHitBox()
        {
            if (_collider != null)
            {
                _collider.enabled = true;
            }

            // Resetting both positions makes the first sweep start here instead of where the
            // previous swing ended.
            _lastFramePos = _currentFramePos = transform.position;

        }
        public void DisableHitBox()
        {
            if (_collider != null)
            {
                _collider.enabled = false;
            }
        }
        // 在动画中同时开启碰撞体和调用攻击开始事件
        public void AttackStartAndEnableHitBox()
        { 
            // AttackStart runs before the collider turns on, so the attack state is set before any
            // trigger hit can be handled.
            AttackStart();
            EnableHitBox();
        }
        // 在动画中同时关闭碰撞体和调用攻击结束事件
        public void AttackEndAndDisableHitBox()
        { 
            AttackEnd();
            DisableHitBox();
        }
    }
}
