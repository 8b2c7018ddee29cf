namespace Undying
{
    /// <summary>
    /// What a search point hides.
    /// </summary>
    public enum SearchPointType
    {
        HiddenItem,
        DeadBodyHiddenItem,
        Herb,
        RabbitHole,
        Well,
        Autograph,
        Enemy,
        HidePoint,
        ZOMBIE_DISCOVERY
    }
}
