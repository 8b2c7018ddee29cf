using System;

namespace Undying.Plants
{
    /// <summary>
    /// What grows on a plot: the crop, how many seeds, when it was planted and how far it has
    /// grown (0 to 1). A value type kept inside the plot's saved state.
    /// </summary>
    [Serializable]
    public struct PlantTask
    {
        public string PlantId;
        public int seedCount;
        public bool Planted;
        public bool Finished;
        public float Progress;
        public uint StartTime;
        public uint LastUpdateProgressTime;

        /// <summary>
        /// Empties the plot: nothing planted, no progress.
        /// </summary>
        public void Reset()
        {
            this = default;
        }
    }
}
