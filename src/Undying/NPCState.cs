/*
 * An NPC's condition; aliases share a value, so Talking equals Virus and Trading equals Settled in
 * comparisons.
 */
namespace Undying
{
    public enum NPCState
    {
        Normal,
        Active = Normal,
        WanderNormal = Normal,
        Dead,
        Death = Dead,
        Dead_Unburied = Dead,
        None,
        Settled,
        Trading = Settled,
        Virus,
        Talking = Virus,
        Down,
        KO = Down,
        Zombie,
        Alive,
        Dead_Buried
    }
}
