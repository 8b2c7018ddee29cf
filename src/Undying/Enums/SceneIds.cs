namespace Undying.Enums
{
    /// <summary>
    /// Ids of the levels (scenes) a character can be placed in.
    /// </summary>
    public static class SceneIds
    {
        public const string AnLing_House_L1 = "AnLing_House_L1";
    }
}
