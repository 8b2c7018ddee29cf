/*
 * Component holding a duration in game hours for each symptom level and returning it converted to
 * seconds.
 */
using UnityEngine;

namespace Undying
{
    public class GradedSymptomDurationConfig : MonoBehaviour
    {
        [SerializeField]
        private int level1Duration = 24;
        [SerializeField]
        private int level2Duration = 24;
        [SerializeField]
        private int level3Duration = 24;

        public int GetDuration(SymptomLevelType levelType)
        {
            // A level not matched by the switch keeps this 24-hour default.
            int targetGameHour = 24;
            switch (levelType)
            {
                case SymptomLevelType.SLIGHT:
                    targetGameHour = level1Duration;
                    break;
                case SymptomLevelType.NORMAL:
                    targetGameHour = level2Duration;
                    break;
                case SymptomLevelType.SEVERE:
                    targetGameHour = level3Duration;
                    break;
                default:
                    break;
            }

            // Hours times 3600 gives seconds; e.g. a level2Duration of 12 returns 43200 for
            // NORMAL.
            return targetGameHour * 3600;
        }


    }
}
