using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Something in the world a worker can pick up.
    /// </summary>
    public interface IPickable
    {
        GameObject Entity { get; }
        Transform Anchor { get; }
        string InteractId { get; }
        PickAnimationType AnimationType { get; }
        ItemInfo Item { get; }
        bool CanBePick { get; }
        bool Picked { get; }
        bool Picking { get; set; }
        bool ForceGoToAnchor { get; }
        bool AffectedBySymptom { get; }
        bool OnPick(IWorker picker);
    }
}
