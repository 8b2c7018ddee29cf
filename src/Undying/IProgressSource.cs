namespace Undying
{
    /// <summary>
    /// Work in progress: Progress runs from 0 to 1 while working; -1 means idle and -2 failed.
    /// </summary>
    public interface IProgressSource
    {
        float Progress { get; }
    }
}
