namespace Undying.Item
{
    /// <summary>
    /// Extra kinds an item can have besides its base type (food, placement, weapon, ...). The
    /// first commit checks each kind under several spellings, so those share one value.
    /// </summary>
    public enum ExtType
    {
        Placement,
        Food,
        Fresh,
        Weapon,
        Clothing,
        vehicletools,
        Card,
        Storage,
        Endurance,
        PlacementItem = Placement,
        PlaceOnGround = Placement,
        PutStore = Placement,
        ExtTypes_Food = Food,
        EXTTYPE_FOOD = Food,
        Edible = Food,
        Eatable = Food,
        Eat = Food,
        EatableAssem = Food,
        Hunger = Food,
        fresh = Fresh,
        Perishable = Fresh,
        canequip_weapon = Weapon,
        ExtTypes_Weapon = Weapon,
    }
}
