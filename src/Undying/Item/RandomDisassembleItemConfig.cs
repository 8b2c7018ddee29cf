using System;

namespace Undying.Item
{
    /// <summary>
    /// One weighted item that taking a random-output item apart may give.
    /// </summary>
    [Serializable]
    public class RandomDisassembleItemConfig
    {
        public ItemMaterial item;
        public float weight = 1f;
    }
}
