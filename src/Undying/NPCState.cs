namespace Undying
{
    public enum NPCState
    {
        Normal,
        Dead,
        Death = Dead,
        Dead_Unburied = Dead,
        None,
        Active,
        Virus,
        Settled,
        Down,
        KO = Down,
        Zombie,
        Alive,
        Trading,
        Dead_Buried,
        WanderNormal,
        Talking
    }
}
