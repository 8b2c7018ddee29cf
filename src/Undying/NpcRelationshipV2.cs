namespace Undying
{
    public enum NpcRelationshipV2
    {
        Indifference,
        Over,
        Friend,
        Hostile,
        Neutral,
        Hatred,
        Hostility,
        Friendly,
        Respect,
        Intimacy,
        Enemy,
        Stranger,
        Acquaintance,
        Friend1,
        Friend2,
        BestFriend,
        Colleague,
        Worker,
        Hate,
        Dead,
        BaseFriend,
        Leave
    }
}
