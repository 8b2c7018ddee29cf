namespace Undying.Item
{
    /// <summary>
    /// The base kind of an item; several names stand for the same kind.
    /// </summary>
    public enum BaseType
    {
        Defaults,
        ItemBase,
        BaseType_Item = ItemBase,
        Weapon,
        BaseType_Weapon = Weapon,
        ItemFood,
        Food = ItemFood,
        HEAL,
        Medicine = HEAL,
        ItemCrop,
        ItemFish,
        ItemSeed,
        ItemTool,
        Facility,
    }
}
