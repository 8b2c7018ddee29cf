/*
 * Saved state of a fishing spot: the game time it was last fished, and whether it is available
 * now.
 */
namespace Undying.Actor
{
    [System.Serializable]
    public class FishingSpot : GameActor
    {
        public uint lastTime;
        public bool available;
    }
}
