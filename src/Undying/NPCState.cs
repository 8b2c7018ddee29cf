namespace Undying
{
    public enum NPCState
    {
        Normal,
        Dead,
        None,
        Active,
        Virus,
        Settled,
        Death,
        Down,
        Zombie,
        Alive,
        KO,
        Trading,
        Dead_Buried,
        Dead_Unburied,
        WanderNormal,
        Talking
    }
}
