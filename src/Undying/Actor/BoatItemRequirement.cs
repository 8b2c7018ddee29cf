using System;

namespace Undying.Actor
{
    /// <summary>
    /// One item a boat needs, and how many of it have been handed in so far.
    /// </summary>
    [Serializable]
    public class BoatItemRequirement
    {
        public ItemMaterial item;
        public int currCount;

        public int NeedCount => item.count;
        public bool IsFullfilled => currCount >= NeedCount;
    }
}
