using SGoap;

namespace Undying
{
    /// <summary>
    /// The live side of one of the agent's goals: whether the goal may be planned for now, and
    /// whether it must cut in front of the goal being performed.
    /// </summary>
    public abstract class GoalInstance
    {
        public Goal Goal { get; }

        public string Key => Goal.Key;

        public float Priority => Goal.Priority;

        protected GoalInstance(Goal goal)
        {
            Goal = goal;
        }

        public virtual bool GoalConditionFit => true;

        public virtual bool NeedPerformImmediately => false;
    }
}
