/*
 * Behavior tree action that marks the task node linked to this tree as finished and reports a
 * progress event to analytics. OnStart fetches the node from a TaskNodeReference component on the
 * same object, and without one every update fails.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;
using Undying.Storyline;
using UnityEngine;

//将完成taskGraph
namespace Undying.BehaviorDesignerExt
{
    [global::BehaviorDesigner.Runtime.Tasks.TaskCategoryAttribute("Undying/Story")]
    public class CompleteBehaviorTreeTask : Action
    {
        private TaskBaseNode taskNode;

        public override void OnStart()
        {
            var taskNodeReference = GetComponent<TaskNodeReference>();
            if (taskNodeReference != null)
            {
                taskNode = taskNodeReference.taskNode;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (taskNode == null)
            {
                return TaskStatus.Failure;
            }

            taskNode.State = QuestState.Finish;

            // The event name ends with the task id and carries the current game day as its value.
            GameAnalyticsService.SendDesignEvent("Progress:TaskComplete:" + taskNode.taskId,
                TimeService.GetCurrentDay());
            return TaskStatus.Success;
        }
    }
}
