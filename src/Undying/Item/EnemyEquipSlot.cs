/*
 * Three enemy equipment slots, valued 0 to 2 in declaration order.
 */
namespace Undying.Item
{
    public enum EnemyEquipSlot
    {
        Head,
        LeftHand,
        Spine,
    }
}
