namespace Undying.Item
{
    /// <summary>
    /// Quality of a built item.
    /// </summary>
    public enum QualityType
    {
        Regular,
    }
}
