/*
 * Action that plays a timeline and keeps running until it stops. OnStart binds the performence to
 * the director, clears the stop flag, plays, and subscribes to the director's stopped event. That
 * event sets the flag, which turns OnUpdate from Running to Success. OnEnd and OnConditionalAbort
 * both unsubscribe, and an abort also stops playback.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Undying/Performence")]
    public class PlayPerformence : Action
    {
        public Performence performence;
        public PlayableDirector director;
        private bool _stopped;

        public override void OnStart()
        {
            if (performence != null && director != null)
            {
                performence.BindSelf(director);
            }

            // Cleared on each start so that a rerun waits for its own playback instead of seeing
            // the previous stop.
            _stopped = false;

            if (director == null)
            {
                Debug.LogError($"BehaviorTree {LevelService.GetGameObjectLevelPath(gameObject)} 的 director 为空");
                return;
            }

            director.Play();

            director.stopped += OnTimelineStopped;
        }

        public override TaskStatus OnUpdate()
        {
            // Checked every tick; if either reference is missing, the task fails at once instead
            // of waiting.
            if (performence == null || director == null)
            {
                return TaskStatus.Failure;
            }

            if (!_stopped)
            {
                return TaskStatus.Running;
            }
            else
            {
                return TaskStatus.Success;
            }
        }

        public override void OnEnd()
        {
            if (director != null)
            {
                director.stopped -= OnTimelineStopped;
            }
        }

        public override void OnConditionalAbort()
        {
            if (director == null)
            {
                return;
            }

            director.Stop();
            director.stopped -= OnTimelineStopped;
        }

        private void OnTimelineStopped(PlayableDirector obj)
        {
            _stopped = true;
        }
    }
}
