/*
 * Four placement cost kinds, valued 0 to 3 in declaration order.
 */
namespace Undying.Item
{
    public enum PlacementItemCostEndurenceType
    {
        Endurance,
        Count,
        ByAttack,
        ByAttackOnce,
    }
}
