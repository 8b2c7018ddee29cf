namespace Undying
{
    public enum EnemyType
    {
        Ranger,
        HUMAN,
        ZOMBIE,
        Zombie,
        Human_Bad,
        Ally,
        MonsterEnemyType,
        NpcEnemyType,
        NPC,
        Human,
        Smart,
        SigLargeSize,
        Normal
    }
}
