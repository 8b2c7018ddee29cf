using System;

namespace Undying
{
    /// <summary>
    /// A zombie herd at a location: how many days it lasts and how many days pass before the next,
    /// when it started and ended (game seconds), and whether it is over.
    /// </summary>
    [Serializable]
    public class ZombieHerd
    {
        public string locationId;
        public uint lastDay;
        public uint gapDay;
        public uint herdStartTime;
        public uint herdOverTime;
        public bool isOver;
    }
}
