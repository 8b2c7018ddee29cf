/*
 * Saved data for a bed, holding just its upgrade level.
 */
using System;

namespace Undying.Actor
{
    [Serializable]
    public class Bed : GameActor
    {
        public int level;
    }
}
