/*
 * Stops the task with the given id through the storyline service and succeeds on the same tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;

namespace Undying
{
	public class StopTask : Action 
	{
        public string taskId;
        public override TaskStatus OnUpdate()
        {
            StorylineService.StopTask(taskId);


            return TaskStatus.Success;
        }
    }
}
