namespace Undying
{
    public enum VisibilityState
    {
        IsHiding,
        Appear,
        Disappear,
        Visible,
        Hidden,
        PreShow,
        Show
    }
}
