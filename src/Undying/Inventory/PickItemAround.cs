using System;

namespace Undying.Inventory
{
    [Serializable]
    public class PickItemAround
    {
    }
}
