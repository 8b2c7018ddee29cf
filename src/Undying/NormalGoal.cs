using SGoap;

namespace Undying
{
    /// <summary>
    /// A goal with no condition of its own: the planner alone decides when it is pursued.
    /// </summary>
    public class NormalGoal : GoalInstance
    {
        public NormalGoal(Goal goal) : base(goal)
        {
        }
    }
}
