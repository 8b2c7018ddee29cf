/*
 * Creates RA_EnemyGenPoint instances under this map at random spots, so callers can spawn enemies
 * at varied places.
 */
using Undying;
using UnityEngine;

namespace Undying.MiniGame.RabbitApocalypse
{
    public class RA_MapCtrl : MonoBehaviour
    {
        [SerializeField] private GameObject prefab_GenPoint;
    

        public RA_EnemyGenPoint GetRandomPoint()
        {
            Vector3 genPos;
            // The ranges are in the map's local space: x is uniform in -350..350 and y in
            // -275..282, a little taller above than below.
            float genX = Random.Range(-350f, 350f);
            float genY = Random.Range(-275f, 282f);
            genPos = new Vector3(genX, genY, 0);
        
            RA_EnemyGenPoint genPoint = Instantiate(prefab_GenPoint, transform).GetComponent<RA_EnemyGenPoint>();
            genPoint.transform.parent = transform;
            genPoint.transform.localPosition = genPos;
            return genPoint;
        }

    }
}
