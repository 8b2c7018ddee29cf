/*
 * How an NPC stands to the player, numbered 0 to 5.
 */
namespace Undying
{
    public enum NPCRelationship
    {
        Self,
        Cody,
        Mobster,
        Stranger,
        Friend,
        Family
    }
}
