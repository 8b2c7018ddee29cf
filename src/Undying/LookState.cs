namespace Undying
{
    public enum LookState
    {
        Normal,
        Look,
        // Anling's look control names the looking state so.
        InLook = Look
    }
}
