namespace Undying.AI
{
    /// <summary>
    /// The animator state names the AI tasks play, by character kind.
    /// </summary>
    public static class FullName
    {
        public static class enemy
        {
            public const string run_blend = "run_blend";
            public const string walk_stuck = "walk_stuck";
            public const string aim = "aim";
            public const string none = "none";
        }
    }
}
