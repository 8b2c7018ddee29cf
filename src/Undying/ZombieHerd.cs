using System;

namespace Undying
{
    /// <summary>
    /// A zombie herd of the world's save: where it roams, how many days it lasts and the days until
    /// the next one, and when it started and ended (game seconds).
    /// </summary>
    [Serializable]
    public class ZombieHerd
    {
        public string locationId;

        public uint lastDay;

        public uint gapDay;

        public bool isOver;

        public uint herdStartTime;

        public uint herdOverTime;
    }
}
