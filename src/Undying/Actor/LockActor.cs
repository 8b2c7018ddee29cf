using System;

namespace Undying.Actor
{
    /// <summary>
    /// Saved state of a lock: whether it has been unlocked.
    /// </summary>
    [Serializable]
    public class LockActor : GameActor
    {
        public bool unlocked;
    }
}
