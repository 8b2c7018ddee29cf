/*
 * Six platform kinds, valued 0 to 5; Ground and Normal both equal Plant.
 */
namespace Undying
{
    public enum PlantPlatformType
    {
        HandMade,
        Streak = HandMade,
        Dispensary,
        DispensaryPlat = Dispensary,
        CardPlay,
        Plant,
        Ground = Plant,
        Normal = Plant,
        Penner,
        Tree,
    }
}
