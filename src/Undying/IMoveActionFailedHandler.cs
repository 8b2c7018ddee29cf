namespace Undying
{
    /// <summary>
    /// Told when the move to the place of its next action failed.
    /// </summary>
    public interface IMoveActionFailedHandler
    {
        void OnMoveActionFailed(IPerformingAction nextAction);
    }
}
