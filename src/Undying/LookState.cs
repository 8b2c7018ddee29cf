namespace Undying
{
    public enum LookState
    {
        Normal,
        Look,
        InLook
    }
}
