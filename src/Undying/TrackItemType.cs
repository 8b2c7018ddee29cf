namespace Undying
{
    /// <summary>
    /// Why items are tracked; its name is passed to the tracking system as the reason.
    /// </summary>
    public enum TrackItemType
    {
        Enhance
    }
}
