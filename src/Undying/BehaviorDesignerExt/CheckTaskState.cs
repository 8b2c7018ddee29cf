/*
 * Behavior tree conditional that asks the assigned quest graph whether the task with the given id
 * is in the target state. It returns Success on a match, and Failure otherwise, including when the
 * quest or the id is missing.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying.BehaviorDesignerExt
{
    [global::BehaviorDesigner.Runtime.Tasks.TaskCategoryAttribute("Undying/Story")]
    public class CheckTaskState : Conditional
    {
        public QuestGraph quest;
        public string taskId;
        public QuestState targetState;

        public override TaskStatus OnUpdate()
        {
            if (quest == null || string.IsNullOrEmpty(taskId))
            {
                return TaskStatus.Failure;
            }

            if (!quest.CheckTaskState(taskId, targetState))
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
