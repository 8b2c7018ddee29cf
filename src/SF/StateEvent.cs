using System;

namespace SF
{
    /// <summary>
    /// An event of a state's animation, fired once the animation's play time reaches _time.
    /// </summary>
    [Serializable]
    public class StateEvent
    {
        public float _time;
    }
}
