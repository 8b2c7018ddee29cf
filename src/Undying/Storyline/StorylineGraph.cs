using GraphProcessor;
using UnityEngine;

namespace Undying.Storyline
{
    /// <summary>
    /// The storyline: the graph of the game's quests.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Story/StorylineGraph")]
    public class StorylineGraph : BaseGraph
    {
    }
}
