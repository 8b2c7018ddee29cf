using System;

namespace Undying.Item
{
    /// <summary>
    /// One keyed mutable property of an item instance.
    /// </summary>
    [Serializable]
    public class PropertyData
    {
        public string key;
        public Property value;
    }
}
