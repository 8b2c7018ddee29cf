using SGoap;

namespace Undying
{
    /// <summary>
    /// The runtime side of one goal of a character's AI: whether the goal may be chosen now, and
    /// whether it must interrupt the current plan as soon as it may.
    /// </summary>
    public abstract class GoalInstance
    {
        protected GoalInstance(Goal goal)
        {
            Goal = goal;
        }

        public Goal Goal { get; }

        public virtual bool GoalConditionFit => true;

        public virtual bool NeedPerformImmediately => false;
    }
}
