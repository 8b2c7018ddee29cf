/*
 * Serializable actor state for an evil vine, holding only an alive flag.
 */
using Undying.Actor;

namespace Undying
{
    [System.Serializable]
    public class EvilVine : GameActor
    {
        public bool alive;
    }
}
