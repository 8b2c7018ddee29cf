namespace Undying.Interaction
{
    /// <summary>
    /// What an interaction asks items for. The requirement panel picks its picture by UnlockDoor
    /// to Fishing; the interactions that use those pictures spell them their own way.
    /// </summary>
    public enum InteractItemProvideType
    {
        SpecificLockpick,
        None,
        Tool,
        Progress,
        General,
        Medical,
        Required,
        PlantReclaim,
        InteractCost,
        WATER_ITEM,
        Watering,
        Group,
        Item,
        InteractItemProvideType6,
        CallCody,
        CAT_BOWL,
        UnlockDoor,
        Window,
        Repairing = Window,
        Gate,
        RepairingDoor = Gate,
        Refuel,
        Fuel = Refuel,
        ReclaimTrap,
        PlaceTrap,
        Simple = PlaceTrap,
        Crowbar,
        SpecificCrowbar = Crowbar,
        Fishing,
        IndependentConsumable = Fishing,
    }
}
