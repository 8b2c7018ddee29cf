using System;

namespace Undying
{
    /// <summary>
    /// One material of a cost: the item, how many the team has and how many it costs.
    /// </summary>
    [Serializable]
    public class ConsumeItemData
    {
        public string itemId;
        public int totalCount;
        public int consumeCount;

        public ConsumeItemData(string itemId, int totalCount, int consumeCount)
        {
            this.itemId = itemId;
            this.totalCount = totalCount;
            this.consumeCount = consumeCount;
        }
    }
}
