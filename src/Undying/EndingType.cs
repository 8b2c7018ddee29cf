namespace Undying
{
    /// <summary>
    /// The story's endings.
    /// </summary>
    public enum EndingType
    {
        a,
        b,
        c,
        d,
    }
}
