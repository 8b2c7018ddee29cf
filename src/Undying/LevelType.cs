namespace Undying
{
    /// <summary>
    /// How a level is kept: a normal saved level, one that keeps no state, or a dungeon.
    /// </summary>
    public enum LevelType
    {
        Normal,
        NoPersistence,
        Dungeon
    }
}
