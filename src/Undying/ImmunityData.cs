using System;

namespace Undying
{
    /// <summary>
    /// Progress toward immunity to one symptom: how many times it has been overcome, of how many
    /// needed.
    /// </summary>
    [Serializable]
    public class ImmunityData
    {
        public int needCount;
        public int currentCount;
    }
}
