/*
 * Gives a catcher what it reads of its target (position, facing and whether it can be caught),
 * plus hooks that match ICatcher's catch start, start exit and end, and one for damage.
 */
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A character that can be caught.
    /// </summary>
    public interface ICatcherTarget
    {
        CatchContextBase CatchContext { get; }
        GameObject Entity { get; }
        Vector3 Position { get; }
        Vector3 Forward { get; }
        bool CanBeCaught { get; }
        void OnDamage(IAttackDamage damage);
        void OnCatchStart(CatchContextBase context);
        void OnCatchEnd();
        void OnCatchStartExit();
        void SetPosition(Vector3 targetPos);
        void SetRotation(Quaternion value);
    }
}
