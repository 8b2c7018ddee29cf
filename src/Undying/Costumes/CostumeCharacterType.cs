namespace Undying.Costumes
{
    /// <summary>
    /// Whose costumes, numbered as the costumes page's character tabs: Anling (also named by her
    /// model and as the zombie), then Cody.
    /// </summary>
    public enum CostumeCharacterType
    {
        Anling,
        CharAnlingHashstone = Anling,
        Zombie = Anling,
        Cody
    }
}
