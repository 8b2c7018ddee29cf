using System;

namespace Undying.Storyline
{
    /// <summary>
    /// A quest of the storyline graph: the quest graph that holds its tasks.
    /// </summary>
    [Serializable]
    public abstract class QuestBaseNode : TaskGraphNode
    {
        public QuestGraphBase questGraph;

        public string questId => questGraph != null ? questGraph.questId : null;
    }
}
