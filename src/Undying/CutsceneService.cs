/*
 * Keeps one paused timeline director and a callback so a later resume call can restart it; a
 * second pause before a resume replaces both, and the earlier director stays paused.
 */
using UnityEngine.Playables;

namespace Undying
{
    using System;
    using UnityEngine;
    using UnityEngine.Playables;
    using UnityEngine.Timeline;

    public static class CutsceneService
    {
        private static PlayableDirector pausedDirector;
        private static Action resumeCallback;
    
        public static void PauseTimelineDirector(PlayableDirector director, Action callback)
        {
            director.Pause();
            pausedDirector = director;
            resumeCallback = callback;
        }

        public static void ResumeTimelineDirector()
        {
            if (pausedDirector != null)
            {
                pausedDirector.Resume();
                resumeCallback?.Invoke();
            }

            // Both slots are cleared even when nothing was paused, so a repeated resume does
            // nothing.
            pausedDirector = null;
            resumeCallback = null;
        }
    }
}
