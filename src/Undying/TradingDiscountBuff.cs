using System;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// Lowers what traders ask by a fraction (0.1 is 10 percent off) while it lasts; several add
    /// up.
    /// </summary>
    [Serializable]
    public class TradingDiscountBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float DiscountRate;

        public override string GetBuffId() => nameof(TradingDiscountBuff);
    }
}
