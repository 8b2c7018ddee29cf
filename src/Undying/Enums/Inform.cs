namespace Undying.Enums
{
    /// <summary>
    /// Inform messages shown through UIService.ShowInform; the member name is the inform type.
    /// </summary>
    public enum Inform
    {
        CodyIsAround,
        RefuseSneak,
        NoDamage
    }
}
