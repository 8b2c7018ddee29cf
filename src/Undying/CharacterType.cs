namespace Undying
{
    public enum CharacterType
    {
        ENEMY,
        NPC,
        Human,
        ZOMBIE,
        Cody,
        Player,
        Zombie,
        Anling,
        Hero,
        ZombieEnemy,
        MainPerson
    }
}
