using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something with hit points that can die.
    /// </summary>
    public interface ILife : IDestructible
    {
        bool Dead { get; }
        GameObject Entity { get; }
        int HpUpperLimit { get; }
        int Hp { get; }
        float DestroyExp { get; }
    }
}
