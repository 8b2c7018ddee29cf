using System;

namespace Undying.Item
{
    [Serializable]
    public class RTD_BagSlot
    {
    }
}
