/*
 * Saved state for a collectible plot note; taked records whether it has been picked up.
 */
namespace Undying
{
    [System.Serializable]
    public class Note : Undying.Actor.GameActor
    {
        public  bool taked;
    }
}
