/*
 * Static entry point for counter operations that forwards each call to a delegate. A system must
 * assign the delegates before any call, because the wrappers invoke them directly.
 */
using System;
namespace Undying
{
    public static class CounterService
    {
        /// <summary>
        /// CounterSystem assigns these when it loads.
        /// </summary>
        public static Func<string, int> GetCounterValueImpl;
        public static Action<string, int> AddCounterValueImpl;
        public static Func<string, bool> CheckCounterReachImpl;
        public static Action<string, int> SetCounterValueImpl;
        public static int GetCounterValue(string key)
        {
            return GetCounterValueImpl(key);
        }
        public static void AddCounterValue(string key, int delta)
        {
            AddCounterValueImpl(key, delta);
        }
        public static bool CheckCounterReach(string key)
        {
            return CheckCounterReachImpl(key);
        }
        public static void SetCounterValue(string key, int value)
        {
            SetCounterValueImpl(key, value);
        }
    }
}
