/*
 * A goal that holds a public Catcher and overrides neither GoalConditionFit nor
 * NeedPerformImmediately.
 */
using SGoap;
using UnityEngine;

namespace Undying
{
    public class ResponseBeCaughtGoal : GoalInstance
    {
        public GameObject Catcher;
        public ResponseBeCaughtGoal(Goal goal) : base(goal)
        {
        }
    }
}
