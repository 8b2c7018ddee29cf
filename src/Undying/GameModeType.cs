namespace Undying
{
    /// <summary>
    /// The mode a world is played in; several names stand for the same mode.
    /// </summary>
    public enum GameModeType
    {
        Story = 0,
        StoryMode = Story,
        Normal = Story,
        Standard = Story,
        TimeCat = Story,
        Endless = 1,
        EndlessMode = Endless,
        PureStoryMode,
        Practice,
        Tutorial,
        NakuDemo,
        Survival,
    }
}
