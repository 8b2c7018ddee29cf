using System;
using Undying.Actor;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Saved state of a gather object (mushroom, wild greens, herb): the item it gives, and when it
    /// was last gathered. Gathering it down starts it growing back; it is mature again once its
    /// grow time has passed. One never gathered is mature.
    /// </summary>
    [Serializable]
    public class GatherObject : GameActor
    {
        public string gatherItemId;
        public bool gathered;
        public uint gatheredTime;
        public float growSeconds = 86400f;

        public bool IsMature => !gathered || growSeconds <= 0 ||
                                TimeService.GetGameTotalSeconds() - gatheredTime >= growSeconds;
    }
}
