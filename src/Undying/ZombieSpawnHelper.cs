/*
 * Spawns an enemy from a template at a given pose, parents it and calls Setup(true, false) on its
 * controller, which must be an EnemyController.
 */
using UnityEngine;

namespace Undying
{
    public static class ZombieSpawnHelper
    {
        public static void SpawnZombieAsync(EnemyTemplate enemyTemplate, Transform parent, Vector3 position,
            Quaternion rotation)
        {
            var enemy = EnemyTemplateHelper.SpawnEnemy(enemyTemplate, position, rotation);
            enemy.transform.SetParent(parent);
            (enemy.GetComponent<Enemy>().EnemyController as EnemyController).Setup(true, false);
        }
    }
}
