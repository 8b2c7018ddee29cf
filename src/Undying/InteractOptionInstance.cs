using System;
using System.Threading;
using Undying.Interaction;

namespace Undying
{
    /// <summary>
    /// Whether an interaction option can be chosen now: normally yes, with a warning, or not at all
    /// (for example while the player is busy).
    /// </summary>
    public enum InteractOptionState
    {
        Normal,
        Enable = Normal,
        Available = Normal,
        Warning,
        Disable
    }

    /// <summary>
    /// One option offered for the focused target: the button it is bound to, how it shows, and what
    /// runs when it is chosen. A value type: a changed copy must be stored back.
    /// </summary>
    public struct InteractOptionInstance
    {
        public string ButtonString;
        public bool IsHold;
        public InteractOptionState State;
        public string Description;
        public IInteractTarget Target;
        public IInteractOptionProvider Provider;
        public IInteractItemProvider InteractItemProvider;
        public Action<IInteractTarget, CancellationTokenSource> Action;
    }
}
