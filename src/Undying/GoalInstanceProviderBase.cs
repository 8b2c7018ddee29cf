using SGoap;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Sits beside a character's AI agent and makes the goal instance for each of its goals.
    /// </summary>
    public abstract class GoalInstanceProviderBase : MonoBehaviour
    {
        public abstract GoalInstance CreateGoalInstance(Goal goal);
    }
}
