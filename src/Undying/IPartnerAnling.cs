using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Anling as a zombie partner.
    /// </summary>
    public interface IPartnerAnling
    {
        Vector3 Position { get; }
        bool IsMad { get; }
        void CalmDown();
        bool IsStun { get; }
    }
}
