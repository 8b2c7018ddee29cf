using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A collider area that receives hits for its owner.
    /// </summary>
    public interface IHurtBox
    {
        IHurtBoxOwner Owner { get; }
        Vector3 ClosestPoint(Vector3 pos);
        Vector3 Position { get; }
    }
}
