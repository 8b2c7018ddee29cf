using Undying.Item;

namespace Undying.Inventory
{
    /// <summary>
    /// A slot of a slot container, holding one stack.
    /// </summary>
    public interface IItemSlot
    {
        ItemInfo Item { get; }
        bool IsLocked { get; }
        bool IsTempLocked { get; }
        bool IsEmpty();
        bool IsAvailable();
        string GetItemId();
        int GetCount();
        float GetEndurance();
        ItemInfo GetItem();
        void SetItem(ItemInfo itemInfo);
        void SetLock(bool value);

        /// <summary>
        /// Slots that never hold a temporary lock ignore it.
        /// </summary>
        void SetTempLock(bool value)
        {
        }
    }
}
