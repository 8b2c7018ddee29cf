namespace Undying.Service
{
    /// <summary>
    /// How the story's last day ended.
    /// </summary>
    public enum EndGameType
    {
        Bad,
    }
}
