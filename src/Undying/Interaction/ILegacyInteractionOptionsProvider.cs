using System.Collections.Generic;

namespace Undying.Interaction
{
    /// <summary>
    /// An older-style interactable that lists its options itself.
    /// </summary>
    public interface ILegacyInteractionOptionsProvider
    {
        string GetInteractOptionTitle();
        IEnumerable<InteractOptionInstance> GetInteractOptions();
    }
}
