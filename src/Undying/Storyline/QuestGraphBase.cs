using GraphProcessor;

namespace Undying.Storyline
{
    /// <summary>
    /// The graph of a quest's tasks, named by its quest id. After loading, its nodes know their
    /// graph again.
    /// </summary>
    public class QuestGraphBase : BaseGraph
    {
        public string questId;

        public virtual void OnBeforeSerialize()
        {
        }

        public virtual void OnAfterDeserialize()
        {
            foreach (var node in nodes)
            {
                if (node != null)
                {
                    node.graph = this;
                }
            }
        }
    }
}
