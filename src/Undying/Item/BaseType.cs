namespace Undying.Item
{
    /// <summary>
    /// The base kind of an item; several names stand for the same kind (the medicine counts read
    /// the same medicines as HEAL and as BaseType_Item).
    /// </summary>
    public enum BaseType
    {
        Defaults,
        ItemBase,
        Weapon,
        BaseType_Weapon = Weapon,
        ItemFood,
        Food = ItemFood,
        HEAL,
        Medicine = HEAL,
        BaseType_Item = HEAL,
        ItemCrop,
        ItemFish,
        ItemSeed,
        ItemTool,
        Facility,
    }
}
