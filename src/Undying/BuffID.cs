namespace Undying
{
    /// <summary>
    /// Buff ids (a buff's id is the name of its class).
    /// </summary>
    public static class BuffID
    {
        public const string IncreaseBagCapacityBuff = "IncreaseBagCapacityBuff";
    }
}
