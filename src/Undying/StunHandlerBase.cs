using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Stuns what an attack or item hits; each kind of stun is one handler asset.
    /// </summary>
    public abstract class StunHandlerBase : ScriptableObject
    {
        public abstract void StunTarget(GameObject target);
    }
}
