namespace Undying
{
    /// <summary>
    /// How an enemy closes in on its target.
    /// </summary>
    public enum GetCloseType
    {
        Line,
        Circle,
    }
}
