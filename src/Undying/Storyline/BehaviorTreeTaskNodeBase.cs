/*
 * Task node base that raises the _justStart flag when its state moves from NotStart to Doing. The
 * old state is read before base.SetState overwrites it. Without runtime data, the call does
 * nothing.
 */
using BehaviorDesigner.Runtime;
using GraphProcessor;
using UnityAtomsCustom;
using UnityEngine;

namespace Undying.Storyline
{
    public class BehaviorTreeTaskNodeBase : TaskBaseNode
    {
        protected override void SetState(QuestState state)
        {
            if (runtimeData == null)
            {
                return;
            }

            var lastState = State;
            base.SetState(state);
            if (lastState == QuestState.NotStart && state == QuestState.Doing)
            {
                _justStart = true;
            }
        }
    }
}
