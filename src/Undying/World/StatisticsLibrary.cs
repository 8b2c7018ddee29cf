using System;
using System.Collections.Generic;

namespace Undying.World
{
    /// <summary>
    /// The world's statistics (counts by key) and the key facts of its ending (the day each
    /// happened).
    /// </summary>
    [Serializable]
    public class StatisticsLibrary
    {
        public Dictionary<string, int> records = new Dictionary<string, int>();
        public Dictionary<string, int> endingKeyInfoRecords = new Dictionary<string, int>();

        public void AddRecord(string key, int count)
        {
            records.TryGetValue(key, out var value);
            records[key] = value + count;
        }

        public int GetRecordValue(string key)
        {
            return records.TryGetValue(key, out var value) ? value : 0;
        }

        /// <summary>
        /// Keeps the first day a key fact happened.
        /// </summary>
        public void AddEndingKeyInfoRecords(string value, int days)
        {
            if (!endingKeyInfoRecords.ContainsKey(value))
            {
                endingKeyInfoRecords.Add(value, days);
            }
        }

        public Dictionary<string, int> GetEndingKeyInfoRecordValue()
        {
            return endingKeyInfoRecords;
        }
    }
}
