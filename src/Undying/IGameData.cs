using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A data asset of a data list, found by its id.
    /// </summary>
    public abstract class IGameData : ScriptableObject
    {
        public abstract string GetId();
    }
}
