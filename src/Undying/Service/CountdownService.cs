/*
 * Keeps named countdowns in GameWorldBase.Instance.Countdowns, measured in whole game seconds from
 * TimeService. Starting a key replaces any countdown with that key. Stopping only marks entries
 * ended, and the remaining-time query does not look at that flag.
 */
using System;
using Undying.World;

namespace Undying.Service
{
    public static class CountdownService
    {
        public static Action<string, int> StartCountdownImpl;

        public static void StartCountdown(string key, int duration)
        {
            if (string.IsNullOrEmpty(key))
                return;

            var startTime = (int) TimeService.GetGameTotalSeconds();
            GameWorldBase.Instance.Countdowns.RemoveAll(x => x.key == key);
            GameWorldBase.Instance.Countdowns.Add(new Countdown(key, startTime, duration));
        }

        public static void StopCountdown(string key)
        {
            foreach (var c in GameWorldBase.Instance.Countdowns)
            {
                if (c.key == key)
                {
                    c.ended = true;
                }
            }
        }

        public static int GetCountdownRemainTime(string key)
        {
            foreach (var c in GameWorldBase.Instance.Countdowns)
            {
                if (c.key == key)
                {
                    // Example: start 100, duration 30 and now 120 give 10; at now 140, the
                    // negative result is clamped to 0. An unknown key returns -1.
                    var time = c.startTime + c.duration - (int) TimeService.GetGameTotalSeconds();

                    if (time < 0)
                        time = 0;

                    return time;
                }
            }

            return -1;
        }
    }
}
