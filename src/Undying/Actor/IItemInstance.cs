using System;
using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// An item lying in the world as an object of its own.
    /// </summary>
    public interface IItemInstance
    {
        GameObject Entity { get; }
        string InteractId { get; }
        ItemInfo Item { get; }
        string ItemId { get; }
        int Count { get; }
        bool CanBePick { get; }
        bool Picked { get; }
        bool AffectedBySymptom { get; }
        bool PickAddExp { get; }
        event Action OnPickedEvent;
        void SetPickAddExp();
    }
}
