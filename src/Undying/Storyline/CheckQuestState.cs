/*
 * Behavior tree conditional that succeeds only when the storyline service reports the assigned
 * quest, by its quest id, as Finish. Any other state, or a missing quest, gives Failure.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Undying.Storyline
{
    [global::BehaviorDesigner.Runtime.Tasks.TaskCategoryAttribute("Undying/Story")]
    public class CheckQuestState : Conditional
    {
        public QuestGraph Quest;

        public override TaskStatus OnUpdate()
        {
            if (Quest == null)
            {
                return TaskStatus.Failure;
            }

            var state = StorylineService.GetQuestState(Quest.questId);

            if (state != QuestState.Finish)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
