/*
 * Produces a random NpcCharacteristics from pools set in the inspector. Each pooled field gets one
 * random entry, hostility is rolled against hostileProbability, and maxHp, camp and the bad-guy
 * flag are copied as set.
 */
using Undying.Item;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC/NpcCharacteristicsGenerator")]
    public class NpcCharacteristicsGenerator : ScriptableObject
    {
        [SerializeField] private GameObject[] skinPool;
        [SerializeField] private string[] nameTermPool;
        /// <summary>
        /// Generate compares it as Random.value &lt; hostileProbability, so 0 never makes an NPC
        /// hostile and 0.25 does so about a quarter of the time.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float hostileProbability;
        [SerializeField] private int maxHp = 100;
        [SerializeField] private string[] weaponIdPool;
        [SerializeField] private string[] tradeConfigPool;
        [SerializeField] private string[] talkConfigPool;
        [SerializeField] private BaseType[] demandItemTypePool;
        [SerializeField] private CampType camp;
        /// <summary>
        /// Copied unchanged into isBadGuyAtFirst.
        /// </summary>
        [SerializeField] private bool isBagGuy = false;

        /// <summary>
        /// 至少当血量变为剩余血量的这个比例时，就要尝试逃跑
        /// </summary>
        public float EscapePercentage => 0.1f;
        /// <summary>
        /// x为巡逻路径阈值,y为旋转角度,z为旋转概率
        /// </summary>
        public Vector3 MovementData => new Vector3(1.6f,360, 10);

        /// <summary>
        /// skinId stores the chosen prefab's name, not the object itself. Each call draws fresh
        /// values.
        /// </summary>
        public NpcCharacteristics Generate()
        {
            return new NpcCharacteristics()
            {
                skinId = skinPool.RandomElement().name,
                nameTerm = nameTermPool.RandomElement(),
                maxHp = maxHp,
                weaponId = weaponIdPool.RandomElement(),
                tradeConfigId = tradeConfigPool.RandomElement(),
                talkConfigId = talkConfigPool.RandomElement(),
                demandItemType = demandItemTypePool.RandomElement(),
                hostileAtFirst = Random.value < hostileProbability,
                camp = camp,
                isBadGuyAtFirst = isBagGuy
            };
        }
    }
}
