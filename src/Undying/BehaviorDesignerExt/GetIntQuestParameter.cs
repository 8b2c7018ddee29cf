/*
 * Behavior tree action that holds a quest graph config and a shared int result slot. Its update
 * returns Success on every call.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


namespace Undying.BehaviorDesignerExt
{
    public class GetIntQuestParameter : Action
    {
        public GetIntQuestParameterConfig getIntQuestParameterConfig;

        public SharedInt storeResult;

        public class GetIntQuestParameterConfig
        {
            public QuestGraph questGraph;
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
