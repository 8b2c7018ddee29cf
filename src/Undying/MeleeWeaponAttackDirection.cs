/*
 * Turns a local axis set in the Inspector into a world-space attack direction through the
 * transform, and draws it as a gizmo line when selected and non-zero.
 */
using UnityEngine;

namespace Undying
{
    public class MeleeWeaponAttackDirection : MonoBehaviour
    {
        [SerializeField] private Vector3 axis;

        public Vector3 AttackDirection => transform.TransformDirection(axis);
        private void OnDrawGizmosSelected()
        {
            if (axis.magnitude != 0)
            {
                Gizmos.DrawLine(transform.position, transform.position + AttackDirection);
            }
        }
    }
}
