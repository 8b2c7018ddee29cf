/*
 * Passes statistic records and ending key facts to the statistics system and reads its results
 * back. Both Add methods do nothing while their delegates are unset. Every getter calls its
 * delegate directly and throws until one is assigned.
 */
using System;
using System.Collections.Generic;

namespace Undying.Service
{
    /// <summary>
    /// Game statistics and the key facts of an ending; the statistics system assigns the *Impl delegates.
    /// </summary>
    public static class StatisticsService
    {
        public static Action<string, int> AddEndingKeyInfoRecordImpl;
        public static Action<string, int> AddRecordImpl;
        public static Func<(string key,string value)[]> GetALlStatisticalDataStringImpl;
        public static Func<Dictionary<string,int>> GetEndingKeyInfoRecordImpl;
        public static Func<(string key, Dictionary<string, int> value)> GetEndingShowKeyInfoDataStringImpl;
        public static Func<string, int> GetRecordValueImpl;

        /// <summary>
        /// The fact's text and its day count are passed on unchanged; the assigned delegate decides
        /// how they are kept.
        /// </summary>
        public static void AddEndingKeyInfoRecord(string value, int days)
        {
            AddEndingKeyInfoRecordImpl?.Invoke(value, days);
        }

        public static void AddRecord(string key, int count)
        {
            AddRecordImpl?.Invoke(key, count);
        }

        public static (string key,string value)[] GetALlStatisticalDataString()
        {
            return GetALlStatisticalDataStringImpl();
        }

        public static Dictionary<string,int> GetEndingKeyInfoRecord()
        {
            return GetEndingKeyInfoRecordImpl();
        }

        public static (string key, Dictionary<string, int> value) GetEndingShowKeyInfoDataString()
        {
            return GetEndingShowKeyInfoDataStringImpl();
        }

        public static int GetRecordValue(string key)
        {
            return GetRecordValueImpl(key);
        }

        /// <summary>
        /// The record key is the enum member's name from ToString, so renaming a member makes it
        /// count toward a different key than before.
        /// </summary>
        public static void AddRecord(StatisticalDataType type, int count)
        {
            AddRecord(type.ToString(), count);
        }
    }
}
