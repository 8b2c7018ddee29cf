namespace Undying.Enums
{
    /// <summary>
    /// State switch commands of the mother character, passed as int to CallStateTrans.
    /// </summary>
    public enum State_MomCmd
    {
        Transition,
        WeakEnter,
        MadEnter
    }
}
