namespace Undying
{
    public enum VisibilityState
    {
        IsHiding,
        Appear,
        PreShow = Appear,
        Disappear,
        Visible,
        Show = Visible,
        Hidden,
        // The map dialog spells the visible state this way.
        Visiable = Visible
    }
}
