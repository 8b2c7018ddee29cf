using System;

namespace Undying.Actor
{
    /// <summary>
    /// The saved state of an ore vein: its hit points, and when it started to grow back (-1 while
    /// it is not regrowing).
    /// </summary>
    [Serializable]
    public class OreActor : GameActor
    {
        public int hp;
        public long respawnStartTime = -1;
    }
}
