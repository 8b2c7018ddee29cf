namespace Undying.Item
{
    /// <summary>
    /// The base kind of an item. Each kind prints its lower-case name, which LootService parses as
    /// the BaseTypeWrapper flag of the same name, so those names are declared first and in value
    /// order; the other names are aliases (the medicine counts read the same medicines as HEAL and
    /// as BaseType_Item; crops, fish and seeds are materials, facilities are placed).
    /// </summary>
    public enum BaseType
    {
        none,
        weapon,
        food,
        med,
        tool,
        res,
        placement,
        Defaults = none,
        ItemBase = none,
        Weapon = weapon,
        BaseType_Weapon = weapon,
        ItemFood = food,
        Food = food,
        HEAL = med,
        Medicine = med,
        BaseType_Item = med,
        ItemTool = tool,
        ItemCrop = res,
        ItemFish = res,
        ItemSeed = res,
        Facility = placement,
    }
}
