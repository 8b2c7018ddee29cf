using System;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// Raises Cody's pressure upper limit by a fraction (0.2 adds 20 percent) while it lasts.
    /// </summary>
    [Serializable]
    public class IncreasePressureUpperLimitBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float IncreaseRate;

        public override string GetBuffId() => nameof(IncreasePressureUpperLimitBuff);
    }
}
