using System;

namespace Undying.Actor
{
    /// <summary>
    /// Saved state of a level's power source: whether it has been repaired and whether it is
    /// switched on.
    /// </summary>
    [Serializable]
    public class LevelPowerSource : GameActor
    {
        public bool isFixed;
        public bool isOn;
    }
}
