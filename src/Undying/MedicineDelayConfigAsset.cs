/*
 * Asset holding the delay and duration, in whole hours, for a delayed medicine; the duration
 * defaults to 24.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Item/MedicineDelayConfigAsset")]
    public class MedicineDelayConfigAsset : ScriptableObject
    {
        /// <summary>
        /// Range(1, 5) bounds the inspector field to between 1 and 5 hours.
        /// </summary>
        [SerializeField][Range(1, 5)] private int delayHour = 1;
        [SerializeField] private int durationHour = 24;

        public int DelayHour => delayHour;
        public int DurationHour => durationHour;
    }
}
