/*
 * A goal that fits when an AnimalTarget is set and the linked Attack goal does not fit, so
 * attacking takes priority over hunting. Init must run before GoalConditionFit is read, because
 * the property dereferences the linked goal.
 */
using SGoap;
using UnityEngine;

namespace Undying
{
    public class HuntGoal : GoalInstance
    {
        private AttackGoal _attackGoal;
        public GameObject AnimalTarget;

        public void Init(AttackGoal attackGoal)
        {
            _attackGoal = attackGoal;
        }

        public HuntGoal(Goal goal) : base(goal)
        {
        }
        public override bool GoalConditionFit
        {
            get
            {
                if (_attackGoal.GoalConditionFit)
                {
                    return false;
                }

                return AnimalTarget != null;
            }
        }
    }
}
