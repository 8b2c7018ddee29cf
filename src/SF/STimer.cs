using UnityEngine;

namespace SF
{
    /// <summary>
    /// Interval timer on the game clock (Time.time). It counts from its creation or from the last
    /// Restart; while paused (or after Stop) it is never over time and its clock is held.
    /// </summary>
    public class STimer
    {
        public float interval;

        private float _startTime;
        private float _pauseTime;
        private bool _pause;

        public STimer()
        {
            _startTime = Time.time;
        }

        public STimer(float interval)
        {
            this.interval = interval;
            _startTime = Time.time;
        }

        /// <summary>
        /// Pausing holds the elapsed time; unpausing resumes from it.
        /// </summary>
        public bool pause
        {
            get => _pause;
            set
            {
                if (_pause == value)
                {
                    return;
                }

                if (value)
                {
                    _pauseTime = Time.time;
                }
                else
                {
                    _startTime += Time.time - _pauseTime;
                }

                _pause = value;
            }
        }

        public float Elapsed => (_pause ? _pauseTime : Time.time) - _startTime;

        public bool overTime => !_pause && Elapsed >= interval;

        public bool OverTime()
        {
            return overTime;
        }

        /// <summary>
        /// Starts counting again from now; a negative time keeps the current interval.
        /// </summary>
        public virtual void Restart(float time = -1f)
        {
            if (time >= 0f)
            {
                interval = time;
            }

            _startTime = Time.time;
            _pause = false;
        }

        /// <summary>
        /// Holds the timer until the next Restart.
        /// </summary>
        public void Stop()
        {
            pause = true;
        }

        public void SetRandomInterval(float min, float max)
        {
            interval = Random.Range(min, max);
        }

        /// <summary>
        /// Part of the interval that has run, from 0 to 1.
        /// </summary>
        public float GetTimeRate()
        {
            if (interval <= 0f)
            {
                return 1f;
            }

            return Mathf.Clamp01(Elapsed / interval);
        }
    }
}
