namespace Undying
{
    /// <summary>
    /// An NPC's friendship level: the number is the level (an index into the friendship settings,
    /// from Hatred 0 to Intimacy 6). Several names stand for the same level.
    /// </summary>
    public enum NpcRelationshipV2
    {
        Hatred = 0,
        Hate = Hatred,
        Over = Hatred,
        Dead = Hatred,
        Enemy = Hatred,
        Stranger = Hatred,
        Hostility = 1,
        Hostile = Hostility,
        Acquaintance = Hostility,
        Indifference = 2,
        BaseFriend = Indifference,
        Friend1 = Indifference,
        Leave = Indifference,
        Neutral = 3,
        Friend2 = Neutral,
        Friendly = 4,
        Friend = Friendly,
        BestFriend = Friendly,
        Respect = 5,
        Colleague = Respect,
        Intimacy = 6,
        Worker = Intimacy,
    }
}
