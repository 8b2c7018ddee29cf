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

        // A timer reads as its elapsed seconds.
        public static implicit operator float(Timer timer) => timer.Elapsed;
    }
}
