using System;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// Speeds up travel on the world map by a fraction (0.2 travels 20 percent faster) while it
    /// lasts.
    /// </summary>
    [Serializable]
    public class IncreaseWorldMoveSpeedBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float Rate;

        public override string GetBuffId() => nameof(IncreaseWorldMoveSpeedBuff);
    }
}
