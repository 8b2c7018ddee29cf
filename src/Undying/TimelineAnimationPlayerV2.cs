/*
 * Drives a PlayableDirector as an AnimationPlayer. OnPlay restarts it at time zero with the stored
 * speed, waits until the base player stops or the director stops playing, and then stops it if it
 * is still running. SetSpeed passes a new speed to a running graph, and progress is the director's
 * time over its duration.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    /// <summary>
    /// Plays a timeline (its own director, or one set by the caller) at the set speed; the progress
    /// is the director's time over its duration.
    /// </summary>
    public class TimelineAnimationPlayerV2 : AnimationPlayer
    {
        [SerializeField]
        private PlayableDirector director;

        public PlayableDirector Director => director;

        public void SetDirector(PlayableDirector director)
        {
            this.director = director;
        }

        public override void SetSpeed(float speed)
        {
            base.SetSpeed(speed);
            // When the director is not playing, only the base receives the speed, and OnPlay
            // applies _speed when playback starts.
            if (director != null && director.state == PlayState.Playing)
            {
                director.playableGraph.GetRootPlayable(0).SetSpeed(speed);
            }
        }

        public override float GetProgress()
        {
            if (director == null || director.duration <= 0)
            {
                return base.GetProgress();
            }
            // For example, time 1.5 over a duration of 3 gives 0.5, and clamping keeps any time
            // outside the timeline within 0 to 1.
            return Mathf.Clamp01((float)(director.time / director.duration));
        }

        public override void Stop()
        {
            if (director != null)
            {
                director.Stop();
            }
            base.Stop();
        }

        protected override async UniTask OnPlay(CancellationToken token)
        {
            if (director == null)
            {
                return;
            }
            director.time = 0;
            director.Play();
            director.playableGraph.GetRootPlayable(0).SetSpeed(_speed);
            try
            {
                await UniTask.WaitUntil(() => !Playing || director.state != PlayState.Playing, cancellationToken: token);
            }
            finally
            {
                // This runs on cancellation too, so the director does not keep playing after the
                // wait ends.
                if (director.state == PlayState.Playing)
                {
                    director.Stop();
                }
            }
        }
    }
}
