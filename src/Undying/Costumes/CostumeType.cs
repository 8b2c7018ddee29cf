namespace Undying.Costumes
{
    /// <summary>
    /// Costume slots, numbered as the costumes page's tabs: head, body, suit.
    /// </summary>
    public enum CostumeType
    {
        Head,
        Body,
        Suit,
    }
}
