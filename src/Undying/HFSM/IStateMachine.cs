namespace Undying.HFSM
{
    /// <summary>
    /// What a state sees of the machine that holds it.
    /// </summary>
    public interface IStateMachine
    {
        /// <summary>
        /// Called by the active state when it has finished and a pending change may now happen.
        /// </summary>
        void StateCanExit();
    }
}
