using System;
using System.Collections.Generic;
using Undying.Item;

namespace Undying.Inventory
{
    /// <summary>
    /// A bag as it is saved: its slots in order.
    /// </summary>
    [Serializable]
    public class RTD_Bag
    {
        public List<RTD_BagSlot> _slots = new List<RTD_BagSlot>();
    }
}
