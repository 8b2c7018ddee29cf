using UnityEngine;

namespace Undying.Interaction
{
    /// <summary>
    /// Something a player can interact with: whether it is available now, from how far, its
    /// priority among targets in range, its title and where the operation tip shows.
    /// </summary>
    public interface IInteractTarget
    {
        bool Available { get; }

        float InteractDistance { get; }

        int Priority { get; }

        string GetDialogTitle();

        Vector3 GetOperationTipPosition();

        /// <summary>
        /// Gives the part of this target that is a T, when it has one.
        /// </summary>
        bool TryCast<T>(out T target) where T : class;
    }
}
