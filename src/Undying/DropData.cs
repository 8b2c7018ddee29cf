using System;

namespace Undying
{
    /// <summary>
    /// A drop table: the chance that anything drops, and the weighted cells one of which drops.
    /// </summary>
    [Serializable]
    public class DropData
    {
        [Serializable]
        public class DropCell
        {
            public float _chance;
            public ItemDescription items;
        }

        public DropCell[] _dropCells = Array.Empty<DropCell>();
        public float _dropChance = 1.0f;
    }
}
