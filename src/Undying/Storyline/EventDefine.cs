namespace Undying.Storyline
{
    /// <summary>
    /// Names of the storyline's events on the event bus.
    /// </summary>
    public static class EventDefine
    {
        public const string Trade = "Trade";
        public const string TradeWithOtis = "TradeWithOtis";
        public const string MissionStateChanged = "MissionStateChanged";
        public const string NineOhClock = "NineOhClock";
        public const string KeyInfo_CheckTaskStart = "KeyInfo_CheckTaskStart";
        public const string KeyInfo_CheckTaskEnd = "KeyInfo_CheckTaskEnd";
    }
}
