namespace Undying
{
    /// <summary>
    /// Ids of the buffs that the code looks up by name (the ids their buffs report from
    /// GetBuffId and that the buff services add them under).
    /// </summary>
    public static class BuffId
    {
        public const string Stun = "Stun";

        public const string ReduceHpUpperLimitWhenMad = "ReduceHpUpperLimitWhenMad";
    }

    /// <summary>
    /// Buff ids (a buff's id is the name of its class).
    /// </summary>
    public static class BuffID
    {
        public const string IncreaseBagCapacityBuff = "IncreaseBagCapacityBuff";
    }
}
