/*
 * A goal that fits whenever the forceHoldHand bool reference reads true, rechecked on every read,
 * and asks for immediate performance.
 */
using SGoap;
using UnityAtoms.BaseAtoms;

namespace Undying
{
    public class FollowGoal : GoalInstance
    {
        private readonly BoolReference _forceHoldHand;

        public FollowGoal(Goal goal, BoolReference forceHoldHand) : base(goal)
        {
            _forceHoldHand = forceHoldHand;
        }

        public override bool GoalConditionFit => _forceHoldHand.Value;
        public override bool NeedPerformImmediately => true;
    }
}
