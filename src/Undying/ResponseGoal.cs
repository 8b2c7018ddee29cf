/*
 * A goal that fits while any of its actions is usable and asks for immediate performance.
 */
using SGoap;
using UnityEngine;

namespace Undying
{
    public class ResponseGoal : GoalInstance
    {
        private readonly Action[] _actions;

        public ResponseGoal(Goal goal, Action[] actions) : base(goal)
        {
            _actions = actions;
        }

        public override bool NeedPerformImmediately => true;

        public override bool GoalConditionFit
        {
            get
            {
                // Null entries are skipped, and the first usable action ends the scan. An empty or
                // all-null array gives false.
                foreach (var action in _actions)
                {
                    if (action == null)
                        continue;
                    if (action.IsUsable())
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
