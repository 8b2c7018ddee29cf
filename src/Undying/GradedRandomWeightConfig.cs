/*
 * Component holding one random weight per symptom level and returning the weight for SLIGHT,
 * NORMAL or SEVERE.
 */
using UnityEngine;

namespace Undying
{
    public class GradedRandomWeightConfig : MonoBehaviour
    {
        public uint level1RandomWeight = 1;
        public uint level2RandomWeight = 1;
        public uint level3RandomWeight = 1;

        public uint GetRandomWeight(SymptomLevelType levelType)
        {
            switch (levelType)
            {
                case SymptomLevelType.SLIGHT:
                    return level1RandomWeight;
                case SymptomLevelType.NORMAL:
                    return level2RandomWeight;
                case SymptomLevelType.SEVERE:
                    return level3RandomWeight;
                // Any other level falls back to a weight of 1, which matches the field defaults.
                default:
                    return 1;
            }
        }
    }
}
