/*
 * Keeps a saved count of spawned actors, regrows that count over game time, and spawns that many
 * prefab instances around itself. Bind works out how many whole generation periods have passed
 * since the saved timestamp. It adds them to the count, up to maxCount, and then spawns. Each
 * spawned instance gets a GeneratedActor that calls ReduceOneActorCount once when it is marked
 * destroyed, so the saved count shrinks as actors are removed.
 */
using Sirenix.OdinInspector;
using Undying.Actor;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class ActorGeneratorBehaviour : MonoActorBehaviour<ActorGenerator>
    {
        [SerializeField] private int maxCount = 10;
        [SerializeField] private int initCount = 5;

        [SerializeField] private int generateDuration = 24;

        [SerializeField] private GameObject actorPrefab;

        [SerializeField] private float radius = 5;

        private ActorGenerator _actor;
        
        public override void Bind(ActorGenerator actor)
        {
            _actor = actor;
            // generateDuration is in hours, so 24 gives 86400 seconds per period. For example,
            // 200000 elapsed seconds gives 2 periods, and with count 9 and maxCount 10 the clamp
            // cuts this to 1.
            var generateCount = Mathf.Clamp((int)(((long)TimeService.GetGameTotalSeconds() - _actor.timeStamp) / (generateDuration * 3600)), 0, maxCount - _actor.count);

            if (generateCount > 0)
            {
                _actor.count += generateCount;
                // The timestamp moves forward only by the whole periods used, so a partly finished
                // period still counts toward the next Bind.
                _actor.timeStamp += generateCount * generateDuration * 3600;
            }
            
            SpawnActors();
        }

        /// <summary>
        /// Builds the saved state for a generator seen for the first time: initCount actors, with
        /// the timer starting at the current game time.
        /// </summary>
        public override ActorGenerator Get_NewActor()
        {
            var newGenerator = new ActorGenerator
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                count = initCount,
                timeStamp = (int)TimeService.GetGameTotalSeconds(),
            };

            return newGenerator;
        }

        public void ReduceOneActorCount()
        {
            // While the count is full, no period counts toward regrowth, so the timer restarts
            // from the first removal.
            if (_actor.count == maxCount)
            {
                _actor.timeStamp = (int)TimeService.GetGameTotalSeconds();
            }
            // The clamp keeps the count at 0 when it is already empty.
            _actor.count = Mathf.Clamp(_actor.count - 1, 0, maxCount);
        }

        private void SpawnActors()
        {
            for (var i = 0; i < _actor.count; i++)
            {
                // Picks a random point within radius on the horizontal plane and snaps it to the
                // NavMesh; if snapping fails, the actor spawns at the generator's own position.
                var circlePos = Random.insideUnitCircle * radius;
                var spawnPos = transform.position;
                if (NavMesh.SamplePosition(transform.position + new Vector3(circlePos.x, 0, circlePos.y), out var hit, radius, NavMesh.AllAreas))
                {
                    spawnPos = hit.position;
                }
                
                // Instances are parented to the generator, and the loop index is added to each
                // name.
                var spawnedFrog = Object.Instantiate(actorPrefab, spawnPos, Quaternion.identity, transform);
                spawnedFrog.name = $"{spawnedFrog.name}{i}";
                spawnedFrog.AddComponent<GeneratedActor>().SetGenerator(this);
            }
        }


    }
}
