namespace Undying.Costumes
{
    /// <summary>
    /// Costume slots.
    /// </summary>
    public enum CostumeType
    {
        Suit,
        Head,
        Body,
    }
}
