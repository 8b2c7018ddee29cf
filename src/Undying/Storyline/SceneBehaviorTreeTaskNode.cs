/*
 * Behavior-tree task node for quest graphs that names its tree by a string-constant tag. It keeps
 * private fields for the tree object, a success flag and a done flag.
 */
using BehaviorDesigner.Runtime;
using GraphProcessor;
using UnityAtomsCustom;
using Undying.BehaviorDesignerExt;
using Undying.GameSystem;
using UnityEngine;

namespace Undying.Storyline
{
    [ShowInGraph(typeof(QuestGraphBase))]
    [NodeMenuItem("QuestGraph/BehaviorTreeTask - Scene")]
    public class SceneBehaviorTreeTaskNode : BehaviorTreeTaskNodeBase
    {
        public StringConstant behaviorTreeTag;

        private GameObject _behaviorTreeObj;
        private bool _finishAsSuccess;
        private bool _selfDone;
    }
}
