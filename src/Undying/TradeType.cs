namespace Undying
{
    /// <summary>
    /// Kinds of trade with an NPC.
    /// </summary>
    public enum TradeType
    {
        Normal,
        Trade,
        TradeMurder,
        TradeDelicacy,
        NpcSearch,
    }
}
