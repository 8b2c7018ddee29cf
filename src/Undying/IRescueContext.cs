namespace Undying
{
    /// <summary>
    /// One rescue in progress between a rescuer and the one being rescued.
    /// </summary>
    public interface IRescueContext
    {
        IRescueTarget RescueTarget { get; }

        void Complete();

        void Cancel();
    }
}
