/*
 * Graph node that marks the quest itself finished. It reads and writes its state through the
 * storyline service under the owning graph's quest id. Process adopts the input only when it
 * equals Finish, then outputs the current state as an int.
 */
using System;
using GraphProcessor;
using UnityEngine;

namespace Undying.Storyline
{
    [ShowInGraph(typeof(QuestGraphBase))]
    [NodeMenuItem("QuestGraph/End")]
    public class EndTaskNode : TaskGraphNode
    {
        [Input] [NonSerialized] public int input;

        public override string name => "End(Task)";

        protected override QuestState GetState()
        {
            return StorylineService.GetQuestState(((QuestGraphBase)graph)?.questId);
        }

        protected override void SetState(QuestState state)
        {
            StorylineService.SetQuestState(((QuestGraphBase)graph)?.questId, state);
        }

        protected override void Process()
        {
            // Once the quest is finished, Process returns before writing outputValue, so
            // outputValue keeps its last value.
            if (State == QuestState.Finish)
            {
                return;
            }

            var state = (QuestState)GetInputValue<int>(nameof(input));
            if (state == QuestState.Finish)
            {
                State = state;
            }

            outputValue = (int)State;
        }
    }
}
