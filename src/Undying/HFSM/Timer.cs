using UnityEngine;

namespace Undying.HFSM
{
    /// <summary>
    /// Measures the game time since it was created or last reset.
    /// </summary>
    public class Timer
    {
        private float _startTime;

        public Timer()
        {
            Reset();
        }

        public float Elapsed => Time.time - _startTime;

        public void Reset()
        {
            _startTime = Time.time;
        }

        /// <summary>
        /// Whether more time than the given seconds has passed since the last reset.
        /// </summary>
        public static bool operator >(Timer timer, float duration)
        {
            return timer.Elapsed > duration;
        }

        /// <summary>
        /// Whether less time than the given seconds has passed since the last reset.
        /// </summary>
        public static bool operator <(Timer timer, float duration)
        {
            return timer.Elapsed < duration;
        }
    }
}
