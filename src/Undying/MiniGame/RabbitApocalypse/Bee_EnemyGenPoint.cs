/*
 * Marks a spawn position and entry direction for bee-minigame enemies and passes itself to an
 * existing Bee_EnemyCtrl through OnBorn. The enemy reads _direction to set its draw order and
 * copies moveDirection from this point.
 */
using UnityEngine;

namespace Undying.MiniGame.RabbitApocalypse
{
// 敌机生成点

public class Bee_EnemyGenPoint : MonoBehaviour
{
    [SerializeField]
    [Range(1, 5)]
    private float spawnTime = 3;

    private float timeCount;

    [SerializeField]
    public InputDirection _direction;

    [SerializeField]

    public Vector3 moveDirection;

    [SerializeField]
    private Bee_EnemyCtrl[] prefab_enenmy;






    private void Start()
    {
        timeCount = spawnTime;
    }


    // 生成某个类型的敌机
    public Bee_EnemyCtrl SpawnEnemy(Bee_EnemyCtrl enemy)
    {
        enemy.OnBorn(this);
        return enemy;
    }
    // 生成某个类型的敌机
    public Bee_EnemyCtrl SpawnEnemy(Bee_EnemyCtrl enemy,int level)
    {
        enemy.OnBorn(this,level);
        return enemy;
    }
}
}
