namespace Undying
{
    /// <summary>
    /// A quest's or task's state, saved as a number. A task that is not started reads 0; the quest
    /// graph carries states on its ports as numbers and accepts a task when the one before it gives
    /// Finish (2). Several names stand for the same state.
    /// </summary>
    public enum QuestState
    {
        NotStart = 0,
        None = NotStart,
        Locked = NotStart,
        notAccepted = NotStart,
        InProcess = 1,
        Running = InProcess,
        Doing = InProcess,
        Active = InProcess,
        Finish = 2,
        Finished = Finish,
        Completed = Finish,
        Complete = Finish,
        COMPLETED = Finish,
        Passed = Finish,
        Processed = Finish,
        Triggered = Finish,
        Stop = 3,
        Stopped = Stop,
        Failed = Stop,
    }
}
