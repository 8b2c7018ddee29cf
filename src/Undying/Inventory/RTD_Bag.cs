using System;

namespace Undying.Inventory
{
    [Serializable]
    public class RTD_Bag
    {
    }
}
