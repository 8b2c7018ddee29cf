/*
 * Extension methods that pass item prototype and endurance queries to the item service. An
 * ItemReference reaches its maximum endurance through its ItemInfo.
 */
namespace Undying
{
    public static class ItemInfoExtension
    {
        public static Item.ItemData GetPrototype(this Item.ItemInfo item)
        {
            return Service.ItemService.GetItemPrototypeByItemId(item.itemId);
        }

        public static int GetMaxEndurance(this Item.ItemInfo item)
        {
            return Service.ItemService.GetMaxEndurance(item);
        }
    }

    public static class ItemReferenceExtension
    {
        public static int GetMaxEndurance(this Inventory.ItemReference itemRef)
        {
            return itemRef.GetItemInfo().GetMaxEndurance();
        }

        public static float GetEndurancePercent(this Inventory.ItemReference itemRef)
        {
            // Both values are cast to float before dividing, so endurance 30 of a maximum 120
            // gives 0.25 instead of the 0 that integer division would give. A maximum of 0 yields
            // Infinity, or NaN when endurance is also 0.
            return (float)itemRef.Endurance / (float)itemRef.GetMaxEndurance();
        }
    }
}
