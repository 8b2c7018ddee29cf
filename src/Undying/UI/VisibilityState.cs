namespace Undying.UI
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
