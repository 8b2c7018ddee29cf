namespace SF
{
    /// <summary>
    /// Events of a playing state, advanced with the state's play time.
    /// </summary>
    public interface IStateEvents
    {
        void updateEvents(float playTime, bool newLoop);
    }
}
