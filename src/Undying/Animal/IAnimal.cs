using System;
using UnityEngine;

namespace Undying.Animal
{
    /// <summary>
    /// A wild animal with a nest that can be hunted.
    /// </summary>
    public interface IAnimal
    {
        bool InNest { get; }
        bool Dead { get; }
        bool CanBeHunt { get; }
        void Kill();
        void ForceLeaveNest();
        void SetName(string name);
        void SetSpawnPosition(Vector3 position);
        void SetWanderPosition(Vector3 position);
        void SetNest(GameObject nest);
        void OnDeadCallback(Action action);
    }
}
