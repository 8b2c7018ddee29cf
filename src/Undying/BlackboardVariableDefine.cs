namespace Undying
{
    /// <summary>
    /// Names of values the game keeps on the world's blackboard.
    /// </summary>
    public static class BlackboardVariableDefine
    {
        public const string TradeTaskCounter = "TradeTaskCounter";
        public const string LastTradeDay = "LastTradeDay";
    }
}
