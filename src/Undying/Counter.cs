/*
 * Serializable records for a named integer counter and for a timed countdown measured in game
 * seconds.
 */
using System;
namespace Undying
{
    [Serializable]
    public class Counter
    {
        public string key;
        public int value;
        public Counter(string counterKey, int initialValue)
        {
            key = counterKey;
            value = initialValue;
        }
    }
    [Serializable]
    public class Countdown
    {
        public string key;
        public int startTime;
        public int duration;
        /// <summary>
        /// Set once the end time has passed; CountdownSystem then removes the entry.
        /// </summary>
        public bool ended;
        public Countdown(string countdownKey, int startSeconds, int durationSeconds)
        {
            key = countdownKey;
            startTime = startSeconds;
            duration = durationSeconds;
        }
    }
}
