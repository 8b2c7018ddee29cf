namespace Undying
{
    /// <summary>
    /// A command the player may interrupt by hand.
    /// </summary>
    public interface IInterruptableCommand
    {
        bool CanManualInterrupt { get; }
    }
}
