namespace Undying
{
    public enum QuestState
    {
        Running,
        Completed,
        Finish,
        Passed,
        Locked,
        notAccepted,
        Complete,
        Active,
        Failed,
        Processed,
        Triggered,
        Stop,
        COMPLETED,
        NotStart,
        InProcess,
        Doing,
        Stopped,
        None,
        Finished
    }
}
