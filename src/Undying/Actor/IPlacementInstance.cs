using System;
using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// An item placed in the world (a trap, a cage, a toy) that can be put away again.
    /// </summary>
    public interface IPlacementInstance
    {
        event Action BeforeDestroy;

        ItemInfo PlacementItem { get; }

        void SetItem(ItemInfo item, Vector3 pos);

        void Placed();

        void PutAway();
    }
}
