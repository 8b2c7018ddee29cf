using SGoap;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Sits beside a CharacterAIAgent and makes the goal instance for each of its goals.
    /// </summary>
    public abstract class GoalInstanceProviderBase : MonoBehaviour
    {
        public abstract GoalInstance CreateGoalInstance(Goal goal);
    }
}
