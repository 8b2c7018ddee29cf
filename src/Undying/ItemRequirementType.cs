namespace Undying
{
    /// <summary>
    /// Which payload Dialog_ItemRequirement is sent; the senders name the four layouts their own
    /// way.
    /// </summary>
    public enum ItemRequirementType
    {
        CraftPlatform,
        Upgrade_CraftPlat = CraftPlatform,
        InteractableMission,
        FarmRent = InteractableMission,
        NPCInteractPoint,
        GiveItem = NPCInteractPoint,
        Upgradable,
        EquipmentRepair = Upgradable,
        Raid = Upgradable,
    }
}
