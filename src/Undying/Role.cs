namespace Undying
{
    /// <summary>
    /// Which of the two player characters a behaviour-tree task acts on.
    /// </summary>
    public enum Role
    {
        Anling,
        Cody
    }
}
