using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    [TaskCategory("Dungeon")]
    public class WaitTimelineTime : Action
    {
        public SharedGameObject directorGO;
        private PlayableDirector director;

        public float targetTime;

        public override void OnStart()
        {
            // If the shared variable is unset, director stays null and OnUpdate fails on the first
            // tick.
            if (directorGO != null && directorGO.Value != null)
            {
                director = directorGO.Value.GetComponent<PlayableDirector>();
            }

            if (director != null)
            {
                // Clamping keeps a target beyond the timeline's end reachable; with a duration of
                // 12.5, a target of 20 becomes 12.5.
                targetTime = Mathf.Clamp(targetTime, 0, (float)director.duration);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (director == null)
            {
                return TaskStatus.Failure;
            }

            // Succeeds once the timeline is within 0.1 seconds before the target or anywhere past
            // it, so a frame that jumps past the target still matches.
            if (director.time >= targetTime - 0.1f)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }
}
