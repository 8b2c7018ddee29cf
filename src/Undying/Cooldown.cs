namespace Undying
{
    /// <summary>
    /// Counts an interval down by the time its owner passes in. A new cooldown starts running;
    /// EnterCooldown and Reset start it again from the full interval.
    /// </summary>
    public class Cooldown
    {
        public float Interval { get; set; }

        public float RemainTime { get; private set; }

        public Cooldown(float interval)
        {
            Interval = interval;
            RemainTime = interval;
        }

        public bool IsOver => RemainTime <= 0f;

        public void EnterCooldown()
        {
            RemainTime = Interval;
        }

        public void Reset()
        {
            RemainTime = Interval;
        }

        /// <summary>
        /// Passes time and tells whether the cooldown is over.
        /// </summary>
        public bool OverTime(float deltaTime)
        {
            if (RemainTime > 0f)
            {
                RemainTime -= deltaTime;
            }
            return RemainTime <= 0f;
        }
    }
}
