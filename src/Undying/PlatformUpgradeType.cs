/*
 * Two values: System means UpgradeLevel (0), and every other alias means Independent (1), so
 * Disassemble equals Inventory.
 */
namespace Undying
{
    public enum PlatformUpgradeType
    {
        UpgradeLevel,
        System = UpgradeLevel,
        Independent,
        Disassemble = Independent,
        Partship = Independent,
        Inventory = Independent,
        UpgradeFacility = Independent,
        InGame = Independent,
        UpgradeLvlUpPlatform = Independent,
    }
}
