namespace Undying.Item
{
    /// <summary>
    /// Extra kinds an item can have besides its base type (food, placement, weapon, ...).
    /// </summary>
    public enum ExtType
    {
        Placement,
        PlacementItem,
        Hunger,
        canequip_weapon,
        Clothing,
        vehicletools,
        ExtTypes_Weapon,
        ExtTypes_Food,
        fresh,
        Food,
        Fresh,
        PlaceOnGround,
        PutStore,
        Eat,
        Eatable,
        EatableAssem,
        Perishable,
        Card,
        Weapon,
        Storage,
        Endurance,
        EXTTYPE_FOOD,
        Edible,
    }
}
