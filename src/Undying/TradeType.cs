namespace Undying
{
    /// <summary>
    /// Kinds of trade with an NPC: a plain trade (opened by the player), a raid (opened by the
    /// NPC's search), or a trade of delicacies. Several names stand for the same kind.
    /// </summary>
    public enum TradeType
    {
        Trade,
        Normal = Trade,
        TradeMurder,
        NpcSearch = TradeMurder,
        TradeDelicacy,
    }
}
