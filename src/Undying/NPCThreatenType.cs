/*
 * Three threat kinds; every alias equals the member above it.
 */
namespace Undying
{
    public enum NPCThreatenType
    {
        Field,
        InArea = Field,
        Hostile,
        Stink = Hostile,
        Normal,
        LockedOn = Normal,
    }
}
