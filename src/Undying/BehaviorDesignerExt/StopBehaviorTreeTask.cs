/*
 * Behavior tree action that sets the task node linked to this tree to Stop. Like the completing
 * action, it reads the node once in OnStart from a TaskNodeReference on the same object, and it
 * fails while no node was found.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.Storyline;

//将终止taskGraph
namespace Undying.BehaviorDesignerExt
{
    [global::BehaviorDesigner.Runtime.Tasks.TaskCategoryAttribute("Undying/Story")]
    public class StopBehaviorTreeTask : Action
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

            taskNode.State = QuestState.Stop;

            return TaskStatus.Success;
        }
    }
}
