using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something a character works at (a platform, a lock, a plant); the partner stands at the
    /// Cody anchor to work there.
    /// </summary>
    public interface IWorkTarget
    {
        Transform CodyAnchor { get; }
    }
}
