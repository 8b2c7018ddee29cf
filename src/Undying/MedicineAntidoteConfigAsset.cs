/*
 * Asset of tuning numbers for an antidote medicine. It holds a health limit increase plus amounts
 * and whole-hour durations for several timed effects, such as an attack power bonus, healing per
 * hour and an interaction speed bonus, all exposed through read-only properties.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Item/MedicineAntidoteConfigAsset")]
    public class MedicineAntidoteConfigAsset : ScriptableObject
    {
        [Header("通用")]
        [SerializeField] private int increaseHpLimit;

        [Header("疲劳虚弱")]
        [SerializeField] private int weakTimeHour;
        [Header("回光返照")]
        [SerializeField] private int pauseDeclineTimeHour;
        [Header("肌体强化")]
        [SerializeField] private int increaseAttackPower;
        [SerializeField] private int increaseAttackPowerTimeHour;
        [Header("快速增殖")]
        [SerializeField] private int recoverHpPerHour;
        [SerializeField] private int recoverHpTimeHour;
        [Header("行动迅速")]
        [SerializeField][Range(0, 1)] private float increaseInteractSpeedPercent;
        [SerializeField] private int increaseInteractSpeedTimeHour;
        

        public int IncreaseHpLimit => increaseHpLimit;
        public int WeakTimeHour => weakTimeHour;
        public int PauseDeclineTimeHour => pauseDeclineTimeHour;
        public int IncreaseAttackPower => increaseAttackPower;
        public int IncreaseAttackPowerTimeHour => increaseAttackPowerTimeHour;
        public int RecoverHpPerHour => recoverHpPerHour;
        public int RecoverHpTimeHour => recoverHpTimeHour;
        public float IncreaseInteractSpeedPercent => increaseInteractSpeedPercent;
        public int IncreaseInteractSpeedTimeHour => increaseInteractSpeedTimeHour;
    }
}
