namespace Undying.Service
{
    /// <summary>
    /// How a quick-time event is played.
    /// </summary>
    public enum QTEMode
    {
        Lottery,
        Beat,
        Spline,
    }
}
