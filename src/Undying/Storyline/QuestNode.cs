/*
 * Quest graph node whose state lives in its runtime save data rather than in the node. Outside
 * play mode, or with no save data, it reports NotStart, and it logs an error in the second case.
 * Setting Stop also sets Stop on every task node in the quest graph.
 */
using System;
using GraphProcessor;
using UnityAtomsCustom;
using Undying.Service;
using UnityEngine;

namespace Undying.Storyline
{
    [Serializable]
    [NodeMenuItem("Quest")]
    public class QuestNode : QuestBaseNode
    {
        [NonSerialized]
        public QuestSaveData runtimeData;

     
        /// <summary>
        /// The shown label falls back to a placeholder text when no quest graph is assigned.
        /// </summary>
        public override string name => questGraph == null ? "未指定Quest Info" : questGraph.questId;
        
        
        protected override QuestState GetState()
        {
            if (!Application.isPlaying)
            {
                return QuestState.NotStart;
            }

            if (runtimeData == null)
            {
                Debug.LogError("questSaveData is null,questId:" + questId);
                return QuestState.NotStart;
            }

            return StorylineInternalAPI.GetQuestState(runtimeData);
        }

        protected override void SetState(QuestState state)
        {
            StorylineInternalAPI.SetQuestState(runtimeData, state);

            if (state == QuestState.Stop)
            {
                foreach (var node in questGraph.nodes)
                {
                    if (node is TaskBaseNode taskBaseNode)
                    {
                        taskBaseNode.State = QuestState.Stop;
                    }
                }
            }
        }
    }
}
