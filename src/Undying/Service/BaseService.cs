using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// A service asset: a static facade whose instance is kept by the service system.
    /// </summary>
    public abstract class BaseService : ScriptableObject
    {
    }
}
