/*
 * Fires every configured enemy generator a fixed number of times at a fixed interval, then reports
 * Success. OnStart pushes the template cells into each generator when any are set and arms the
 * countdown, which OnUpdate ticks with Time.deltaTime.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Undying.AI;

namespace Undying
{
    public class BHAE_SpawnEnemy : Action
    {
        [SerializeField] EnemyTemplateCell[] templateCells;
        [SerializeField] EnemyGeneratorBase[] generators;
        [SerializeField] float spawnInterval;
        [SerializeField] int spawnTimes = 1;

        TaskStatus result;

        int currentCount;
        float timeCounting;

        public override void OnStart()
        {
            currentCount = spawnTimes;
            // The countdown starts at a full interval, so the first spawn waits one interval. For
            // example, interval 2 and spawnTimes 3 spawn at about 2, 4 and 6 seconds and succeed
            // at about 8.
            timeCounting = spawnInterval;

            for (int i = 0; i < generators.Length; i++)
            {
                if(templateCells.Length > 0)
                    generators[i].SetTemplate(templateCells);
            }
        }

        public override TaskStatus OnUpdate()
        {
            timeCounting -= Time.deltaTime;

            if (timeCounting <= 0)
            {
                if (currentCount > 0)
                {
                    SpawnEnemy();
                    currentCount--;
                }
                else
                {
                    return TaskStatus.Success;
                }

                timeCounting = spawnInterval;
            }

            return TaskStatus.Running;
        }

        private void SpawnEnemy()
        {
            for (int i = 0; i < generators.Length; i++)
            {
                generators[i].StartSpawn();
            }
        }
    }
}
