/*
 * Adds a public spawned flag to the GameActor base type.
 */
using Debug = UnityEngine.Debug;

namespace Undying.Actor {
    public class ResourceGenerator : GameActor {
        public bool spawned;
    }
}
