using System;

namespace Undying
{
    /// <summary>
    /// Flag set of the poison enhancements an item may take.
    /// </summary>
    [Flags]
    public enum PoisonEnhanceType
    {
        Lethal = 1,
        Paralyzed = 2,
    }
}
