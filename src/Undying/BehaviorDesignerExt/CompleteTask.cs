/*
 * Behavior tree action that tells the assigned quest graph to complete the task with the given id.
 * It fails without calling anything if the quest or the id is missing.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying.BehaviorDesignerExt
{
    [global::BehaviorDesigner.Runtime.Tasks.TaskCategoryAttribute("Undying/Story")]
    public class CompleteTask : Action
    {
        public QuestGraph quest;

        public string taskId;

        public override TaskStatus OnUpdate()
        {
            if (quest == null || string.IsNullOrEmpty(taskId))
            {
                return TaskStatus.Failure;
            }

            quest.CompleteTask(taskId);
            return TaskStatus.Success;
        }
    }
}
