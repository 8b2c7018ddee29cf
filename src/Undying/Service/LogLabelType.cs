namespace Undying.Service
{
    /// <summary>
    /// Labels of the game's log messages, by which the log system filters them.
    /// </summary>
    public enum LogLabelType
    {
        Normal,
        Game,
        LevelSystem,
        Loading,
        Save,
        SymptomSystem,
        Battle,
        Achievement,
        AI,
        Animation,
    }
}
