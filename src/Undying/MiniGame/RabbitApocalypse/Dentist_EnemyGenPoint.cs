/*
 * Marks an enemy spawn spot with a facing direction and a movement vector; SpawnEnemy hands an
 * already created Dentist_EnemyCtrl this point through OnBorn and returns that same enemy.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Undying.MiniGame.RabbitApocalypse
{
    public class Dentist_EnemyGenPoint : MonoBehaviour
    {
        [SerializeField] public InputDirection _direction;
        [SerializeField] public Vector3 moveDirection;
        [SerializeField, Range(1,5)] private float spawnTime = 3;

        private float timeCount;


        private void Start()
        {
            timeCount = spawnTime;
        }

        public Dentist_EnemyCtrl SpawnEnemy(Dentist_EnemyCtrl enemy)
        {
            enemy.OnBorn(this);
            return enemy;
        }


    }
}
