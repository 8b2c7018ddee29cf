/*
 * Marks a spawn location with a facing direction and a movement vector that RA_EnemyCtrl.OnBorn
 * copies. SpawnEnemy hands this point to an enemy that already exists, so the enemy reparents
 * here, and returns that same enemy.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Undying.MiniGame.RabbitApocalypse
{
    public class RA_EnemyGenPoint : MonoBehaviour
    {
        [SerializeField] public InputDirection _direction;
        [SerializeField] public Vector3 moveDirection;
        [SerializeField] private RA_EnemyCtrl[] prefab_enenmy;
        [SerializeField, Range(1,5)] private float spawnTime = 3;

        private float timeCount;


        private void Start()
        {
            timeCount = spawnTime;
        }

        public RA_EnemyCtrl SpawnEnemy(RA_EnemyCtrl enemy)
        {
            enemy.OnBorn(this);
            return enemy;
        }


    }
}
