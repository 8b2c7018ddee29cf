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
        Show,
        // The map dialog spells the visible state this way.
        Visiable = Visible
    }
}
