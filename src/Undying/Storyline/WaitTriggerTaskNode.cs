/*
 * Quest task node that keeps the base accept-and-state flow and adds a serialized trigger tag
 * constant.
 */
using GraphProcessor;
using UnityAtomsCustom;

namespace Undying.Storyline
{
    [ShowInGraph(typeof(QuestGraphBase))]
    [GraphProcessor.NodeMenuItem("QuestGraph/WaitTriggerTask")]
    public class WaitTriggerTaskNode : TaskBaseNode
    {
        public StringConstant triggerTag;
    }
}
