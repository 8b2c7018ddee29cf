/*
 * Quest graph that adds mission tip configs and helpers that check or complete one of this quest's
 * tasks through StorylineService, using the inherited questId.
 */
using Undying.Storyline;
using UnityEngine;

namespace Undying
{
    public class QuestGraph : Storyline.QuestGraphBase, ISerializationCallbackReceiver
    {

        [SerializeField]
        private MissionTipConfig[] missionTipConfigs;

        public MissionTipConfig[] MissionTipConfigs => missionTipConfigs;

        public bool CheckTaskState(string taskId, QuestState targetState)
        {
            return StorylineService.GetTaskState(questId, taskId) == targetState;
        }

        public void CompleteTask(string taskId)
        {
            // The state is set straight to Completed, whatever the task's current state.
            StorylineService.SetTaskState(questId, taskId, QuestState.Completed);
        }
        

    }
}
