using System;

namespace Undying
{
    /// <summary>
    /// The result of one endless-mode game, kept in the public save.
    /// </summary>
    [Serializable]
    public class EndlessModeRecord
    {
        public int day;
        public GameOverReason dieReason;
        public int symptomCount;
        public int declineCount;
        public int unlockedLocationCount;
        /// <summary>
        /// The real time the game ended, as DateTime.ToBinary.
        /// </summary>
        public long recordRealTime;

        public DateTime RecordRealTime => DateTime.FromBinary(recordRealTime);
    }
}
