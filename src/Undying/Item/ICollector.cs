namespace Undying.Item
{
    /// <summary>
    /// An item that collects toward a goal and shows how far it has come.
    /// </summary>
    public interface ICollector
    {
        float CurrentProgress { get; }
        float MaximumProgress { get; }
    }
}
