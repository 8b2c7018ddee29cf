/*
 * Behavior Designer action that succeeds when no task id is set or when the storyline service
 * reports that task as passed, and fails otherwise; it never returns Running.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Undying/ZombieHerd")]
    public class AddZombieHerd : Action
    {
        [SerializeField] private string taskId;
        [SerializeField] private string locationId;
        public override TaskStatus OnUpdate()
        {
            if (string.IsNullOrEmpty(taskId))
            {
                return TaskStatus.Success;
            }

            bool hasPassed = StorylineService.CheckTaskPassed(taskId);
            if (hasPassed)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
