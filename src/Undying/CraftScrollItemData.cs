/*
 * Plain data for one craft list entry: ItemId and productCount pick the shown item, and the three
 * CanCraft flags choose the cell's lock or no-material mark.
 */
using Undying.Inventory;

namespace Undying
{
    public class CraftScrollItemData
    {
        public string name;
        public string description;
        public int currentCount;
        public int productCount;
        public bool cooperate;
        public string ItemId;
        public string receipeId;
        public bool materialCanCraft;
        public bool abilityCanCraft;
        public bool platformCanCraft;
        public bool refMode;
        public ItemReference itemRef;
    }
}
