using UnityEngine;

namespace SF
{
    /// <summary>
    /// Cool-down: ready again once the cool-down time started by StartCoolDown has passed.
    /// </summary>
    public class CoolTimer
    {
        private float _readyTime;

        public CoolTimer()
        {
        }

        public CoolTimer(float coolDown)
        {
            StartCoolDown(coolDown);
        }

        public bool isReady => Time.time >= _readyTime;

        public void StartCoolDown(float time)
        {
            _readyTime = Time.time + time;
        }
    }
}
