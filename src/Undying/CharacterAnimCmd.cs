namespace Undying
{
    /// <summary>
    /// Commands sent to a player character's state animator through CallStateTrans. The first
    /// three share their numbers with State_MomCmd (Transition, WeakEnter, MadEnter): leaving the
    /// special state for Normal, entering Weak, entering Madness.
    /// </summary>
    public enum CharacterAnimCmd
    {
        ExitState = 0,
        EnterWeakState = 1,
        EnterMadstate = 2,
        EnterDyingState,
        Idle,
        WalkTowards,
        RunTowards,
        FlashingTowards
    }
}
