using System;

namespace Undying
{
    /// <summary>
    /// What the symptom select window shows: the options and how many of them must be chosen.
    /// </summary>
    [Serializable]
    public class SymptomSelectInfo
    {
        public SymptomOption[] options;

        public int mandatoryChoicesCount;
    }
}
