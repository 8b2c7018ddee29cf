namespace Undying.Actor
{
    public enum UnlockAnimationType
    {
        Crowbar,
        LockPick,
        Bridge,
        Lockpick,
        WorkForward,
        NormalPlayAnimation
    }
}
