/*
 * Behavior Designer action that succeeds when taskId is null or empty or when StorylineService
 * reports that storyline task as passed, and fails otherwise; it never stays Running.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Undying/ZombieHerd")]
    public class ZombieHerdStart : Action
    {
        [SerializeField] private string taskId;

        public override TaskStatus OnUpdate()
        {
            if (taskId == null || taskId.Length == 0)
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
