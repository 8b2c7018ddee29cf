using System;
using System.Collections.Generic;

namespace Undying.Achievement
{
    /// <summary>
    /// Counts of the achievement records by data id (kept in a world or in the public save).
    /// </summary>
    [Serializable]
    public class AchievementRecordLibrary
    {
        public Dictionary<string, int> records = new Dictionary<string, int>();

        /// <summary>
        /// Counts one more and gives the new count.
        /// </summary>
        public int AddRecord(string id)
        {
            records.TryGetValue(id, out var count);
            count++;
            records[id] = count;
            return count;
        }

        public void SetRecordCount(string id, int count)
        {
            records[id] = count;
        }

        public int GetRecordCount(string id)
        {
            return records.TryGetValue(id, out var count) ? count : 0;
        }
    }
}
