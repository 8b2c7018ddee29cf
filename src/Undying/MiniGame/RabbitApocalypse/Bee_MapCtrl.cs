/*
 * Creates a spawn point from prefab_GenPoint as a child of this object at a random local position,
 * with x in [-350, 350] and y in [-275, 282], and returns its Bee_EnemyGenPoint.
 */
using UnityEngine;

namespace Undying.MiniGame.RabbitApocalypse
{
public class Bee_MapCtrl : MonoBehaviour
{
    [SerializeField]
    private GameObject prefab_GenPoint;

    public Bee_EnemyGenPoint GetRandomPoint()
    {
        Vector3 position;
        var x = Random.Range(-350f, 350f);
        var y = Random.Range(-275f, 282f);
        position = new Vector3(x, y, 0);// 随机生成

        var genPoint = GameObject.Instantiate(prefab_GenPoint, transform).GetComponent<Bee_EnemyGenPoint>();
        genPoint.transform.parent = transform;
        genPoint.transform.localPosition = position;
        return genPoint;

    }
}
}
