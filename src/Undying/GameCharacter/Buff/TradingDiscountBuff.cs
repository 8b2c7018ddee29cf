namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Lowers trade prices by a fraction (0.1 is 10 percent off) while it lasts.
    /// </summary>
    [System.Serializable]
    public class TradingDiscountBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float DiscountRate;

        public override string GetBuffId() => nameof(TradingDiscountBuff);
    }
}
