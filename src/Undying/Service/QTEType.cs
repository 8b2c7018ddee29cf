namespace Undying.Service
{
    /// <summary>
    /// What a quick-time event is for.
    /// </summary>
    public enum QTEType
    {
        Zombie,
        GatherRobust,
    }
}
