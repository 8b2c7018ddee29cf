/*
 * Six pick-up animation kinds, valued 0 to 5 in declaration order.
 */
namespace Undying.Item
{
    public enum PickAnimationType
    {
        Stand,
        Crouch,
        Anim_Fetch,
        Pickup,
        Direct,
        Bend,
    }
}
