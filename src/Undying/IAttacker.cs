using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Whoever or whatever deals an attack.
    /// </summary>
    public interface IAttacker
    {
        GameObject Entity { get; }
        AttackerType GetAttackerType { get; }
    }
}
