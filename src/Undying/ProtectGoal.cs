using SGoap;

namespace Undying
{
    /// <summary>
    /// Fighting off the one who threatens the protected character, while there is one.
    /// </summary>
    public class ProtectGoal : GoalInstance
    {
        public IAttackTarget AttackTarget;

        public ProtectGoal(Goal goal) : base(goal)
        {
        }

        public override bool GoalConditionFit => AttackTarget != null;
    }
}
