/*
 * Quest task that finishes once the player is in a given level. After the task is accepted, each
 * Process call compares the current level id with targetSceneName after "Level_" is removed, and
 * switches to Finish on a match.
 */
using GraphProcessor;
using Undying.Service;

namespace Undying.Storyline
{
    [ShowInGraph(typeof(QuestGraphBase))]
    [GraphProcessor.NodeMenuItem("QuestGraph/WaitSceneTask")]
    public class WaitSceneTaskNode : TaskBaseNode
    {
        public string targetSceneName;

        private string targetSceneNameCache;
        
        public override void Clear()
        {
            base.Clear();
            // Dropping the cached id forces it to be rebuilt from targetSceneName on the next
            // lookup.
            targetSceneNameCache = null;
        }

        protected override void Process() {

            switch (State) {
                case QuestState.NotStart:
                    if (InputValue == 2) {
                        State = QuestState.InProcess;
                    }
                    break;
                case QuestState.InProcess:
                    string sceneName = GetTargetSceneId();

                    // For example, a targetSceneName of "Level_Harbor" becomes "Harbor", and the
                    // task finishes while GetCurrentLevelId returns "Harbor".
                    if (LevelService.GetCurrentLevelId() == sceneName) {
                        State = QuestState.Finish;
                    }
                    break;
                case QuestState.Finish:
                    break;
                case QuestState.Stop:
                    break;
                
            }
        
            OutputValue = (int) State;
        }

        private string GetTargetSceneId()
        {
            if (string.IsNullOrEmpty(targetSceneName))
            {
                return string.Empty;
            }

            // The stripped name is computed once and reused. Replace removes every "Level_" in the
            // string, not only a leading one.
            if (string.IsNullOrEmpty(targetSceneNameCache))
            {
                targetSceneNameCache = targetSceneName.Replace("Level_", string.Empty);
            }
            
            return targetSceneNameCache;
        }
    }
}
