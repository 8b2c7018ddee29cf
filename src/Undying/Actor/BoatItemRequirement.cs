using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// One item a boat needs, and how many of it have been handed in so far.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Boat/BoatItemRequirement")]
    public class BoatItemRequirement : ScriptableObject
    {
        public Undying.Item.ItemInfo item;
        public int currCount;

        public int NeedCount => item.count;
        public bool IsFullfilled => currCount >= NeedCount;
    }
}
