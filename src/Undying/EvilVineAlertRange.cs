/*
 * Trigger volume that tracks colliders on the vine's target layers and reports entries and exits
 * to its EvilVineBehaviour. Ally enemies and CharacterController colliders are skipped. The
 * earliest entry still inside is the collider handed out as the current target.
 */
using System.Collections.Generic;
using Undying.GameCharacter.Enemy;
using UnityEngine;

namespace Undying
{
    public class EvilVineAlertRange : MonoBehaviour
    {
        [SerializeField] private EvilVineBehaviour evilVineBehaviour;

        private readonly List<Collider> _targetsInRange = new List<Collider>();

        /// <summary>
        /// The layer test shifts a bit by the collider's layer. A collider on layer 9 passes only
        /// if bit 512 is set in TargetLayer.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            //Check Layer & type
            if (((1 << other.gameObject.layer) & evilVineBehaviour.TargetLayer) > 0)
            {
                if (other.TryGetComponent(out IEnemyController enemy) && enemy.GetEnemyType == EnemyType.Ally)
                {
                    return;
                }

                if (other is CharacterController)
                {
                    return;
                }

                // A repeated enter event adds the collider again, and each exit removes only one
                // entry.
                _targetsInRange.Add(other);
                evilVineBehaviour.OnTargetEnterAlertRange(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_targetsInRange.Contains(other))
            {
                _targetsInRange.Remove(other);
                evilVineBehaviour.OnTargetExitAlertRange(other);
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
                // Entries stay in arrival order, so the earliest one still inside is returned.
                return _targetsInRange[0];
            }
        }

        /// <summary>
        /// Empties the list without calling OnTargetExitAlertRange for the removed colliders.
        /// </summary>
        public void Clear()
        {
            _targetsInRange.Clear();
        }
    }
}
