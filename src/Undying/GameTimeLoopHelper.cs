namespace Undying
{
    /// <summary>
    /// Counts the game ticks (game seconds) the time drive systems let pass, for the work that
    /// waits on game time.
    /// </summary>
    public static class GameTimeLoopHelper
    {
        public static ulong TotalTicks { get; private set; }

        public static ulong SixtyTicks { get; private set; }

        public static void UpdateTicks(uint ticks)
        {
            TotalTicks += ticks;
        }

        public static void UpdateSixtyTicks()
        {
            SixtyTicks++;
        }
    }
}
