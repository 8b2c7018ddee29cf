using Undying.Actor;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something a worker gathers items from: the worker starts, then finishes or fails, and the
    /// object gives out what was gathered.
    /// </summary>
    public interface IGatherableObject
    {
        GameObject GameObject { get; }
        string InteractId { get; }
        GatherAnimationType AnimationType { get; }
        /// <summary>
        /// Gathered items are made by the worker unless the object says otherwise.
        /// </summary>
        ItemGenerateMethod ItemGenerateMethod => ItemGenerateMethod.ByWorker;
        Transform AnlingAnchor { get; }
        Vector3 DropPosition { get; }
        (bool, string) CanGather { get; }
        bool CodyCanGather { get; }
        IWorker Worker { get; }
        void WorkerGatherStart(IWorker worker);
        void WorkerGatherFinish();
        void WorkerGatherFail();
        ItemInfo GiveGatherItem(bool costGatherObject);
    }
}
