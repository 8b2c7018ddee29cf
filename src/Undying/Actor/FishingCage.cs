/*
 * Saved state of a fishing cage: the bait and its total value, the catch parameters copied from
 * config, the catch flags, two game-time stamps and the net's endurance.
 */
using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    [System.Serializable]
    public class FishingCage : GameActor
    {
        public ItemInfo baitItem;
        public float baitItemValue;
        public float catchInterval;
        public float catchRate;
        public float extraRate;
        /// <summary>
        /// Game time in seconds when bait was last placed, as set by PlaceBait.
        /// </summary>
        public uint lastCalculateTimeStamp;
        public bool caught;
        public bool caughtExtra;
        public uint destroyTimeStamp;
        public int endurance;

    }
}
