namespace Undying.Actor
{
    public enum CraftPlatformType
    {
        Tool,
        Medicine,
        Food,
        OutletCabinet,
        MainLevelMedicine,
        Cook,
        Med,
        Tools,
        Meds,
        Foods,
    }
}
