namespace Undying
{
    public enum PlantPlatformType
    {
        Ground,
        HandMade,
        Dispensary,
        CardPlay,
        DispensaryPlat,
        Plant,
        Penner,
        Normal,
        Tree,
        Streak,
    }
}
