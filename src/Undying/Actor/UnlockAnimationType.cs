namespace Undying.Actor
{
    /// <summary>
    /// Which timeline plays while a lock is being opened.
    /// </summary>
    public enum UnlockAnimationType
    {
        None,
        Crowbar,
        LockPick,
        Lockpick = LockPick,
        Bridge,
        NormalPlayAnimation,
        WorkForward
    }
}
