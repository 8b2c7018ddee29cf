using System.Collections.Generic;

namespace Undying.Interaction
{
    /// <summary>
    /// Gives an interaction point its options and its title, as the objects that own the point set
    /// them up.
    /// </summary>
    public interface ILegacyInteractionOptionsProvider
    {
        IEnumerable<InteractOptionInstance> GetInteractOptions();

        string GetInteractOptionTitle();
    }

    /// <summary>
    /// An interaction target whose options come from the provider set on it, and which is told
    /// when the player focuses on it.
    /// </summary>
    public interface IInteractionPoint : IInteractTarget
    {
        ILegacyInteractionOptionsProvider GetInteractOptionProvider();

        void Focus(IMainPlayer player);

        void LoseFocus(IMainPlayer player);
    }
}
