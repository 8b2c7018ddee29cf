namespace Undying
{
    public enum ItemRequirementType
    {
        FarmRent,
        CraftPlatform,
        InteractableMission,
        NPCInteractPoint,
        Upgradable,
        EquipmentRepair,
        GiveItem,
        Raid,
        Upgrade_CraftPlat,
    }
}
