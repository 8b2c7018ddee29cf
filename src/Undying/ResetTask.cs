/*
 * Resets the task with the given id through the storyline service and succeeds on the same tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;

namespace Undying
{
    public class ResetTask : Action
    {
        public string taskId;
        public override TaskStatus OnUpdate()
        {
            StorylineService.ResetTask(taskId);


            return TaskStatus.Success;
        }
    }
}
