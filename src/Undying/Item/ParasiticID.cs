namespace Undying.Item
{
    /// <summary>
    /// Key of the mutable property set on a weapon coated with paralysing poison.
    /// </summary>
    public static class ParasiticID
    {
        public const string Paralyzed = "Paralyzed";
    }
}
