using System;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// Raises the walking speed by a fraction (0.5 adds 50 percent).
    /// </summary>
    [Serializable]
    public class IncreaseMovementSpeedBuff : CharacterBuffBase
    {
        public float increasePercent;

        public override string GetBuffId() => nameof(IncreaseMovementSpeedBuff);
    }
}
