using System;

namespace Undying.Item
{
    /// <summary>
    /// One weighted entry of a random drop.
    /// </summary>
    [Serializable]
    public class DropItemConfig
    {
        public ItemDescription item;
        public float weight = 1f;
    }
}
