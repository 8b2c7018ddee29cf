using UnityEngine;

namespace SF
{
    /// <summary>
    /// Timer whose interval is drawn again from a range on every restart.
    /// </summary>
    public class SRandTimer : STimer
    {
        private float _min;
        private float _max;

        public void SetIntervalRangeMinMax(float min, float max)
        {
            _min = min;
            _max = max;
        }

        public override void Restart(float time = -1f)
        {
            base.Restart(time >= 0f ? time : Random.Range(_min, _max));
        }
    }
}
