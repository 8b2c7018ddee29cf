namespace Undying
{
    /// <summary>
    /// Ids of levels the story names.
    /// </summary>
    public static class LevelIdDefinition
    {
        public const string AnLing_House_L1 = "AnLing_House_L1";
        public const string Prison_Ending_01 = "Prison_Ending_01";
    }
}
