/*
 * A goal that fits while its public ExecutionTarget is set and asks for immediate performance.
 * Unity's null check also treats a destroyed target as unset.
 */
using SGoap;
using UnityEngine;

namespace Undying
{
    public class ExecutionGoal : GoalInstance
    {
        public GameObject ExecutionTarget;
        public override bool NeedPerformImmediately => true;
        public override bool GoalConditionFit => ExecutionTarget != null;

        public ExecutionGoal(Goal goal) : base(goal)
        {
        }
    }
}
