namespace Undying
{
    /// <summary>
    /// How an enemy is spawned. The order matters: an enemy starts with navigation on when its
    /// state comes after AWAKE (or is ASLEEP), so the sleeping states come first.
    /// </summary>
    public enum EnemySpawnState
    {
        None,
        Sleep,
        Static,
        ASLEEP,
        AWAKE,
        Normal,
        Boss,
        InWaitingSpawnPoint,
        OutWaitingSpawnPoint
    }
}
