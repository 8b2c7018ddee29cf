/*
 * A trigger hit box. When a collider on one of the hit layers carries an IHurtBoxOld whose owner
 * is an IAttackTarget, it raises OnHitSomething with that target's Entity and the collider's
 * position.
 */
using System;
using UnityEngine;

namespace Undying
{
    public class AnlingHitBox : MonoBehaviour
    {
        public event Action<GameObject, Vector3> OnHitSomething;
        [SerializeField] private LayerMask hitLayerMask;

        private void OnTriggerEnter(Collider other)
        {
            // This is a layer bit test. A collider on layer 8 gives 1 << 8 = 256, which survives
            // the AND only when the mask includes layer 8.
            if ((1 << other.gameObject.layer & hitLayerMask.value) > 0 && other.gameObject.TryGetComponent<IHurtBoxOld>(out var hurtBox))
            {
                var attackTarget = hurtBox.Owner as IAttackTarget;
                if (attackTarget != null)
                {
                    // The position passed is the hurt box object's transform position, not a
                    // contact point.
                    OnHitSomething?.Invoke(attackTarget.Entity ,other.transform.position);
                }
            }
        }
    }
}
