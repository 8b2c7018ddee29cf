/*
 * Storage kinds, valued 0 to 7 in declaration order.
 */
namespace Undying.Inventory
{
    public enum StorageType
    {
        Anling,
        MineRailCart,
        CarStorage,
        HomeStorageBox,
        ExtraFood,
        RailCart,
        Fridge,
        Household,
    }
}
