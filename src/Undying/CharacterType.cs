namespace Undying
{
    /// <summary>
    /// A character's kind. The enemy controllers, zombie and human alike, are one kind, which the
    /// character files name ENEMY, Zombie, ZOMBIE, ZombieEnemy and Human.
    /// </summary>
    public enum CharacterType
    {
        ENEMY,
        ZOMBIE = ENEMY,
        Zombie = ENEMY,
        ZombieEnemy = ENEMY,
        Human = ENEMY,
        NPC,
        Cody,
        Player,
        Anling,
        Hero,
        MainPerson
    }
}
