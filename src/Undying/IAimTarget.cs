/*
 * Aim targets give body, head and triangle aim points, a priority and whether they are aimable,
 * and are called as aiming starts, updates and is cancelled.
 */
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something that can be aimed at.
    /// </summary>
    public interface IAimTarget : IExistable
    {
        GameObject Entity { get; }
        Vector3 GetAimBodyPosition { get; }
        bool Aimable { get; }
        Vector3 GetAimHeadPosition { get; }
        void OnBeAimedCancel();
        void OnBeAimed();
        int AimPriority { get; }
        Vector3 GetAimTrianglePosition { get; }
        void OnAimedUpdate();
    }
}
