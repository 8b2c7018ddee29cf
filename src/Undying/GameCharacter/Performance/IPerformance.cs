namespace Undying.GameCharacter.Performance
{
    /// <summary>
    /// A performance a character plays (dialogue, behaviour tree, custom), started, updated and stopped by the performance system.
    /// </summary>
    public interface IPerformance
    {
        bool Completed { get; }
        void Stop();
        bool Started { get; }
        void Start();
        void Update();
        bool CanSkip { get; }
        void Skip();
    }
}
