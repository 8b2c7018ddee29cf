/*
 * Ties a spawned actor back to the ActorGeneratorBehaviour that created it. MarkDestroyed lowers
 * the generator's count only once, however often it is called. SetGenerator must be called before
 * MarkDestroyed.
 */
using UnityEngine;

namespace Undying
{
    public class GeneratedActor : MonoBehaviour
    {
        private ActorGeneratorBehaviour _generator;
        private bool _destroyed;
        public void SetGenerator(ActorGeneratorBehaviour generator)
        {
            _generator = generator;
        }

        public void MarkDestroyed()
        {
            if (!_destroyed)
            {
                _destroyed = true;
                _generator.ReduceOneActorCount();
            }
        }
    }
}
