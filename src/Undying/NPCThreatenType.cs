namespace Undying
{
    public enum NPCThreatenType
    {
        Field,
        Hostile,
        Normal,
        LockedOn,
        InArea,
        Stink
    }
}
