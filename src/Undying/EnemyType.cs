namespace Undying
{
    /// <summary>
    /// An enemy's type. Zombies and human enemies (bad guys, NPCs as enemies) each go by several
    /// names.
    /// </summary>
    public enum EnemyType
    {
        Ranger,
        HUMAN,
        Human = HUMAN,
        Human_Bad = HUMAN,
        NPC = HUMAN,
        NpcEnemyType = HUMAN,
        ZOMBIE,
        Zombie = ZOMBIE,
        MonsterEnemyType = ZOMBIE,
        Ally,
        Smart,
        SigLargeSize,
        Normal
    }
}
