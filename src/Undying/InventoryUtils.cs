/*
 * Slot filter that accepts only the one hard-coded medicine item id, rejecting empty slots before
 * their id is read.
 */
namespace Undying
{
    public class InventoryUtils
    {
        public static bool RescueItemFilter(Undying.Inventory.InventoryItemSlot slot)
        {
            if (slot.IsEmpty())
            {
                return false;
            }

            return slot.GetItemId() == "Item_Medicine_External_T01";
        }
    }
}
