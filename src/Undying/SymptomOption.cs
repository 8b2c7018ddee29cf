using System;

namespace Undying
{
    /// <summary>
    /// One choice offered when Anling gets a symptom: the symptom at a level, with the additional
    /// effect that comes with it.
    /// </summary>
    [Serializable]
    public class SymptomOption
    {
        public string symptomId;

        public SymptomLevelType level;

        public string additionalEffectId;
    }
}
