using System.Threading;

namespace Undying.Interaction
{
    /// <summary>
    /// One option the player can take on a target: how it reads on its button and what it does.
    /// </summary>
    public interface IInteractOptionProvider
    {
        string Description { get; }
        bool IsHold { get; }
        string GetButtonString(IInteractTarget interactTarget);
        void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource);
    }
}
