using System.Threading;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A place the partner may go and investigate on its own (a search point, a sofa): the best
    /// one nearby is chosen by priority.
    /// </summary>
    public interface IPointOfInterest
    {
        PointOfInterestType PointOfInterestType { get; }

        bool UseCommonAnimation { get; }

        int GetPriority();

        GameObject GetAnchor();

        void PartnerInteractStart(CancellationToken token);

        bool CheckInteractFinish();

        void PartnerInteractFinish();

        void PartnerInteractInterrupt();
    }
}
