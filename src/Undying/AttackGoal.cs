using SGoap;

namespace Undying
{
    /// <summary>
    /// Attacking the target the partner was given. Forced following outranks it; an attack already
    /// under way is let finish even when the target has gone.
    /// </summary>
    public class AttackGoal : GoalInstance
    {
        private readonly AnlingAttackAction _attackAction;
        private GoalInstance _followGoal;

        public IAttackTarget AttackTarget;

        /// <summary>
        /// How long the current target has been attacked; the owner switches targets when it runs
        /// long.
        /// </summary>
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

                if (_attackAction != null && _attackAction.Agent != null && _attackAction.Agent.CurrentAction == _attackAction)
                {
                    return true;
                }

                return AttackTarget != null && !(AttackTarget is IDestructible { Destructed: true });
            }
        }
    }
}
