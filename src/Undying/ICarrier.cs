using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something characters ride (a rail cart, a carousel seat, a rocket seat): where each rider
    /// sits and where they get off.
    /// </summary>
    public interface ICarrier
    {
        Transform Transform { get; }

        bool WithUser { get; }

        (Vector3 position, Quaternion rotation) OffAnchor { get; }

        Transform GetAnchor(MemberType memberType, bool isPartner = false);
    }

    /// <summary>
    /// A character that can ride a carrier.
    /// </summary>
    public interface ICarrierUser
    {
        bool IsRideOnCarrier { get; }

        ICarrier RidingCarrier { get; }

        void OnEnterCarrier(ICarrier carrier);

        void OnExitCarrier();
    }
}
