using SGoap;

namespace Undying
{
    /// <summary>
    /// Attack the current attack target while the attack action can be used. The timer counts how
    /// long the target has been attacked, for switching targets; the follow goal, when set, comes
    /// first while it holds.
    /// </summary>
    public class AttackGoal : GoalInstance
    {
        private readonly AnlingAttackAction _attackAction;
        private GoalInstance _followGoal;

        public IAttackTarget AttackTarget;

        public float Timer;

        public AttackGoal(Goal goal, AnlingAttackAction attackAction) : base(goal)
        {
            _attackAction = attackAction;
        }

        public void Init(GoalInstance followGoal)
        {
            _followGoal = followGoal;
        }

        public override bool GoalConditionFit
        {
            get
            {
                if (_followGoal != null && _followGoal.GoalConditionFit)
                {
                    return false;
                }
                if (AttackTarget == null)
                {
                    return false;
                }
                return _attackAction == null || _attackAction.IsUsable();
            }
        }
    }
}
