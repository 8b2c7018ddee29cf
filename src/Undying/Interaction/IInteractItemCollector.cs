namespace Undying.Interaction
{
    /// <summary>
    /// An interaction whose target may be a collector item; it reports that item's progress, or -1
    /// when the target is not one.
    /// </summary>
    public interface IInteractItemCollector
    {
        bool IsInteractingCollectorItem { get; }
        float GetCollectorCurrentProgress { get; }
        float GetCollectorMaximumProgress { get; }
    }
}
