namespace Undying
{
    /// <summary>
    /// Achievement ids as the achievement service knows them.
    /// </summary>
    public static class GameAchievementId
    {
        public const string Ach_Item_GetShotgun = "Ach_Item_GetShotgun";
    }
}
