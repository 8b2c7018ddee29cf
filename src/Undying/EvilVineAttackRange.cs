/*
 * Trigger volume for the vine's attack reach. It keeps colliders on the target layers that expose
 * an IAttackTarget and are not zombies, whether through an IZombie component or an Enemy whose
 * controller is an IZombie. It forwards each entry and exit to the vine behaviour, and the list is
 * emptied when the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class EvilVineAttackRange : MonoBehaviour
    {
        [SerializeField] private EvilVineBehaviour evilVineBehaviour;

        private readonly List<Collider> _targetsInRange = new List<Collider>();

        /// <summary>
        /// Clears the list without exit callbacks, so the vine behaviour is not told that those
        /// targets left.
        /// </summary>
        private void OnDisable()
        {
            _targetsInRange.Clear();
        }

        private void OnTriggerEnter(Collider other)
        {
            //Check Layer & type
            if (((1 << other.gameObject.layer) & evilVineBehaviour.TargetLayer) > 0)
            {
                if (other.TryGetComponent(out IZombie zombie))
                {
                    return;
                }

                if (other.TryGetComponent(out Enemy enemy) && enemy.EnemyController is IZombie)
                {
                    return;
                }

                // Checked after the zombie filters: anything without an IAttackTarget component is
                // ignored.
                if (!other.TryGetComponent(out IAttackTarget _))
                {
                    return;
                }

                _targetsInRange.Add(other);
                evilVineBehaviour.OnTargetEnterAttackRange(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_targetsInRange.Contains(other))
            {
                _targetsInRange.Remove(other);
                evilVineBehaviour.OnTargetExitAttackRange(other);
            }
        }


        public bool HasTargetInRange()
        {
            return _targetsInRange.Count > 0;
        }

        public Collider GetTargetInRange()
        {
            if (_targetsInRange.Count == 0)
            {
                return null;
            }
            else
            {
                // Earliest collider that entered and is still inside.
                return _targetsInRange[0];
            }
        }

        /// <summary>
        /// Empties the list without calling OnTargetExitAttackRange.
        /// </summary>
        public void Clear()
        {
            _targetsInRange.Clear();
        }
    }
}
