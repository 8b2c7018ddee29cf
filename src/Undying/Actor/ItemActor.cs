using System;
using Undying.Item;

namespace Undying.Actor
{
    /// <summary>
    /// The saved state of an item lying in a level.
    /// </summary>
    [Serializable]
    public class ItemActor : GameActor
    {
        public ItemInfo itemInfo;
        public bool isFound;
        public bool pickAddExp;
        public bool notIncludedInResourceInfo;

        public bool IncludedInResourceInfo => !notIncludedInResourceInfo;
    }
}
