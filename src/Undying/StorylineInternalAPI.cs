/*
 * Static helpers that convert the int states stored in quest and task save data to and from
 * QuestState, and create empty save data objects. Setting a task state marks the mission state as
 * changed only when the value actually differs.
 */
using Undying.Storyline;

namespace Undying
{
    /// <summary>
    /// Storyline服务,提供公共操作接口
    /// </summary>
    public static class StorylineInternalAPI
    {
        public static QuestState GetQuestState(QuestSaveData questSaveData)
        {
            return (QuestState)questSaveData.state;
        }

        public static void SetQuestState(QuestSaveData questSaveData, QuestState questState)
        {
            questSaveData.state = (int)questState;
        }

        public static QuestState GetTaskState(TaskSaveData taskSaveData)
        {
            return (QuestState)taskSaveData.state;
        }

        public static void SetTaskState(TaskSaveData taskSaveData, QuestState questState)
        {
            // The early return keeps an unchanged state from being flagged. The quest setter has
            // no such check and marks nothing.
            if (taskSaveData.state == (int)questState)
            {
                return;
            }

            taskSaveData.state = (int)questState;
            StorylineService.MarkMissionStateChanged();
        }

        public static QuestSaveData CreateQuestSaveData()
        {
            return new QuestSaveData();
        }

        public static TaskSaveData CreateTaskSaveData()
        {
            return new TaskSaveData();
        }
    }
}
