using System;

namespace Undying.Item
{
    /// <summary>
    /// One attribute change an item shows, such as the health a food restores.
    /// </summary>
    [Serializable]
    public class ItemAttribute
    {
        public string attributeId;
        public float value;
        public bool isBonus;
    }
}
