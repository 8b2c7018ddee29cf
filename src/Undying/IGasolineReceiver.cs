using UnityEngine;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// A device that can be refuelled with gasoline items.
    /// </summary>
    public interface IGasolineReceiver
    {
        bool CanReceive { get; }
        GameObject GameObject { get; }
        void Receive(ItemInfo item);
    }
}
