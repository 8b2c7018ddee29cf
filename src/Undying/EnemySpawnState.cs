namespace Undying
{
    public enum EnemySpawnState
    {
        Static,
        Normal,
        ASLEEP,
        AWAKE,
        None,
        Sleep,
        InWaitingSpawnPoint,
        OutWaitingSpawnPoint,
        Boss
    }
}
