/*
 * Behavior-tree task node for quest graphs that holds a reference to an external behavior tree
 * asset.
 */
using BehaviorDesigner.Runtime;
using GraphProcessor;

namespace Undying.Storyline
{
    [ShowInGraph(typeof(QuestGraphBase))]
    [NodeMenuItem("QuestGraph/BehaviorTreeTask - Global")]
    public class GlobalBehaviorTreeTaskNode : BehaviorTreeTaskNodeBase
    {
        public ExternalBehaviorTree externalBehaviorTree;
    }
}
