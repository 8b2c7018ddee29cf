using System;

namespace Undying.Item
{
    /// <summary>
    /// A bag slot as it is saved: the item and whether the slot is locked.
    /// </summary>
    [Serializable]
    public class RTD_BagSlot
    {
        public ItemInfo item;
        public bool _locked;
    }
}
