namespace Undying
{
    /// <summary>
    /// A command the player may interrupt by hand.
    /// </summary>
    public interface IInterruptableCommand : ICharacterCommand
    {
        bool CanManualInterrupt { get; }
    }
}
