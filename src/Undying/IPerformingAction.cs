using UnityEngine;

namespace Undying
{
    /// <summary>
    /// An AI action performed at an anchor: the move action before it walks there first, at the
    /// action's speed.
    /// </summary>
    public interface IPerformingAction
    {
        (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor { get; }

        float MoveSpeed { get; }

        bool SetDestinationContinuously { get; }

        bool IsUsable();
    }
}
