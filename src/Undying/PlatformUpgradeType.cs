namespace Undying
{
    public enum PlatformUpgradeType
    {
        Disassemble,
        UpgradeLevel,
        System,
        Independent,
        Partship,
        Inventory,
        UpgradeFacility,
        InGame,
        UpgradeLvlUpPlatform,
    }
}
