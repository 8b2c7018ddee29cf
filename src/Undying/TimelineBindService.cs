using UnityAtomsCustom;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Binds the game's actors to the tracks of a timeline.
    /// </summary>
    public static class TimelineBindService
    {
        /// <summary>
        /// Binds each track of the timeline to the actor whose tag is the track's name (its
        /// animator, or the actor itself); tracks without such an actor stay unbound.
        /// </summary>
        public static void Bind(PlayableDirector director, TimelineAsset timeline)
        {
            if (director == null || timeline == null)
            {
                return;
            }

            foreach (var binding in timeline.outputs)
            {
                if (binding.sourceObject == null || string.IsNullOrEmpty(binding.streamName))
                {
                    continue;
                }

                var actor = AtomicTags.FindByTag(binding.streamName);
                if (actor == null)
                {
                    continue;
                }

                var animator = actor.GetComponentInChildren<Animator>();
                director.SetGenericBinding(binding.sourceObject, animator != null ? (Object)animator : actor);
            }
        }
    }
}
