/*
 * Nine bench kinds, numbered 0 to 8 in the order they are declared.
 */
namespace Undying
{
    public enum BenchType
    {
        CraftBench,
        CookBench,
        MedBench,
        DisassembleBench,
        PlantBench,
        FishFarmBench,
        natureCraftTable,
        fishingNet,
        CookPlatform,
    }
}
