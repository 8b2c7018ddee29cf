/*
 * Reports InFightState as its sensor value and exposes the current attack target; EnsureCodyFight
 * only ever turns the flag on, never off.
 */
using SGoap;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter;
using Undying.Plants;

namespace Undying
{
    public class FightSensor : AIBasicSensor
    {
        public bool InFightState { get; private set; }
        public GameObject CurrentFightTarget => currentAttackTarget;
        public override bool Value => InFightState;
        /// <summary>
        /// FormerlySerializedAs keeps references that were saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("nearbyAliveEnemyController")] [SerializeField] private EnemySensor enemySensor;

        private GameObject currentAttackTarget;
        
        private void Update()
        {
        }

        private void EnsureCodyFight()
        {
            if (!InFightState)
            {
                InFightState = true;
            }
        }
        
        /// <summary>
        /// Returns true only for a non-null GameObject that carries an ICharacter which is not
        /// dead.
        /// </summary>
        private bool CheckAttackTargetAvailable(GameObject target)
        {
            if (target != null && target.TryGetComponent<ICharacter>(out var character))
            {
                if (!character.Dead)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
