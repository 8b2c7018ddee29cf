// Stand-in for the GameAnalytics SDK (namespace GameAnalyticsSDK): a plain analytics service that keeps the design events it is sent.
using System;
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static bool Initialized { get; private set; }

        /// <summary>Design events sent so far: id and value (null when none was given), oldest first.</summary>
        public static readonly List<KeyValuePair<string, float?>> DesignEvents = new List<KeyValuePair<string, float?>>();

        public static void Initialize() => Initialized = true;

        public static void NewDesignEvent(string eventName) => Add(eventName, null);

        public static void NewDesignEvent(string eventName, float eventValue) => Add(eventName, eventValue);

        private static void Add(string eventName, float? value)
        {
            if (string.IsNullOrEmpty(eventName)) throw new ArgumentException("A design event needs an id.", nameof(eventName));
            DesignEvents.Add(new KeyValuePair<string, float?>(eventName, value));
        }
    }
}
