/*
 * Kinds of craft platform; aliases such as Tools, Meds or Cook compare equal to Tool, Medicine or
 * Food.
 */
namespace Undying.Actor
{
    public enum CraftPlatformType
    {
        Tool,
        Tools = Tool,
        Medicine,
        Med = Medicine,
        Meds = Medicine,
        Food,
        Cook = Food,
        Foods = Food,
        OutletCabinet,
        MainLevelMedicine,
    }
}
