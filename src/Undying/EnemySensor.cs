/*
 * Decides whether the agent is in danger from nearby zombies and mirrors that as a named state on
 * the agent. Each physics step it gathers colliders on enemyLayer within queryRadius into a fixed
 * buffer, keeps the living zombies, and counts those that detect either Anling or Cody. Any such
 * zombie, or the force flag, makes InDanger true. GetOneBestEnemy reads the same collider buffer
 * as it was left by the latest step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;

namespace Undying
{
    public class EnemySensor : AIBasicSensor
    {
        [SerializeField] private string state = "Safe";
        [SerializeField] private float queryRadius = 4;
        [SerializeField] private LayerMask enemyLayer;
        [SerializeField] private bool drawGizmos;

        private int threateningEnemyCount { get; set; }
        private int threateningEnemyCloseRangeCount { get; set; }
        
        private bool _forceInDanger;
        private Collider[] _colliderArray;
        private IZombie[] _aliveZombieArray;
        private IZombie[] _threateningZombieArray;
        
        public bool InDanger
        {
            get
            {
                return _forceInDanger || threateningEnemyCount > 0;
            }
        }
        public override bool Value { get => InDanger; }

        private void Awake()
        {
            // All three buffers hold 32 entries, so one query reports at most 32 colliders and any
            // further hits are not seen.
            _colliderArray = new Collider[32];
            _aliveZombieArray = new IZombie[32];
            _threateningZombieArray = new IZombie[32];
        }

        private void FixedUpdate()
        {
            if (Agent == null)
            {
                return;
            }
            
            var count = Physics.OverlapSphereNonAlloc(transform.position, queryRadius, _colliderArray, enemyLayer);
            // Nulls the slots left over from a previous step; 5 hits after a step with 9 leaves
            // slots 5 to 8 empty.
            for (var i = count; i < _colliderArray.Length; i++)
            {
                _colliderArray[i] = null;
            }
            var aliveCount = FilterAliveEnemy(_colliderArray, count, _aliveZombieArray);
            threateningEnemyCount = FilterThreateningEnemy(_aliveZombieArray, aliveCount, _threateningZombieArray, out var threateningEnemyRangeCount);
            // The state is set or removed on every step, so it always tracks the latest count,
            // with no delay or hysteresis.
            if (InDanger)
            {
                Agent.States.SetState(state);
            }
            else
            {
                Agent.States.RemoveState(state);
            }
        }
        
        private void OnDrawGizmos()
        {
            if (drawGizmos)
            {
                Gizmos.DrawWireSphere(transform.position, queryRadius);
                for (var i = 0; i < threateningEnemyCount; i++)
                {
                    Gizmos.DrawSphere(_colliderArray[i].gameObject.transform.position, 0.1f);
                }
            }
        }
        
        /// <summary>
        /// Picks uniformly at random among buffered colliders that carry an ICharacter, with no
        /// check for death or threat. Returns null when there are none.
        /// </summary>
        public GameObject GetOneBestEnemy()
        {
            var characters = new List<ICharacter>();
            // Scans the whole buffer; entries past the latest hit count are cleared after each
            // query.
            foreach (var col in _colliderArray)
            {
                if (col != null && col.TryGetComponent<ICharacter>(out var character))
                {
                    characters.Add(character);
                }
            }

            if (characters.Count == 0)
            {
                return null;
            }
            var index = Random.Range(0, characters.Count);
            return characters[index].GetTransform().gameObject;
        }
        
        /// <summary>
        /// Compacts living zombies to the front of aliveZombies and returns how many there are; for
        /// example, 4 colliders with one dead zombie give 3. Slots past the result keep older
        /// entries.
        /// </summary>
        private int FilterAliveEnemy(Collider[] colliders, int count, IZombie[] aliveZombies)
        {
            var result = 0;
            for (var i = 0; i < count; i++)
            {
                if (colliders[i].TryGetComponent(out IZombie zombie) && !zombie.Dead)
                {
                    aliveZombies[result] = zombie;
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 whenever Anling or Cody is missing. Otherwise it counts living zombies that
        /// are IEnemyController and detect either character, copying them to the front of
        /// threateningZombies. closeRangeCount is left at 0.
        /// </summary>
        private int FilterThreateningEnemy(IZombie[] aliveZombies, int count, IZombie[] threateningZombies, out int closeRangeCount)
        {
            closeRangeCount = 0;
            var anling = Service.CharacterService.GetAnling();
            var cody = Service.CharacterService.GetCody();
            if (anling == null || cody == null)
            {
                return 0;
            }
            var result = 0;
            for (var i = 0; i < count; i++)
            {
                if (aliveZombies[i] is IEnemyController enemyControlActor)
                {
                    if (enemyControlActor.CheckTargetIsDetected(anling.GetTransform().gameObject) 
                        || enemyControlActor.CheckTargetIsDetected(cody.GetTransform().gameObject))
                    {
                        threateningZombies[result] = aliveZombies[i];
                        result++;
                    }
                }
            }
            return result;
        }
    }
}
