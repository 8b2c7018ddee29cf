/*
 * Saved mine cart state: the level it stands in and whether players are riding it.
 */
using Undying.Actor;
using Undying.World;

namespace Undying
{
    [System.Serializable]
    public class MineRailCart : Undying.Actor.GameActor
    {
        public string levelId;
        public bool traveling = false;
    }
}
