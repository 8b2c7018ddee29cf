using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something a character works at; Cody stands at its Cody anchor to help, or at the object
    /// itself when it has no anchor of its own.
    /// </summary>
    public interface IWorkTarget
    {
        Transform CodyAnchor => (this as Component)?.transform;
    }
}
