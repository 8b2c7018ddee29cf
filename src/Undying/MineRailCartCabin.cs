/*
 * A serializable storage box of ItemSlot entries that adds no members to StorageBoxBase.
 */
using Undying.Inventory;

namespace Undying
{
    [System.Serializable]
    public class MineRailCartCabin : StorageBoxBase<ItemSlot>
    {
        
    }
}
