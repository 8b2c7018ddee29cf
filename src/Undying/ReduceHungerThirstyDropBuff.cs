using System;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// Slows the hourly drop of hunger and thirst by a fraction (0.3 drops 30 percent less) while
    /// it lasts.
    /// </summary>
    [Serializable]
    public class ReduceHungerThirstyDropBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float ReduceRate;

        public override string GetBuffId() => nameof(ReduceHungerThirstyDropBuff);
    }
}
