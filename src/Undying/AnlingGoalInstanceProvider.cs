/*
 * Turns each SGoap goal into the goal-instance type that matches its key, passing in the
 * serialized dependencies that type needs. Any unknown key gets a NormalGoal. The "Attack"
 * instance is given the same AnlingAttackAction that later reads its target through the agent's
 * "Attack" goal instance.
 */
using System;
using BehaviorDesigner.Runtime;
using SGoap;
using Undying.GameCharacter.Player;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class AnlingGoalInstanceProvider : GoalInstanceProviderBase
    {
        [SerializeField] private SGoap.Action[] responseActions;
        [SerializeField] private BoolReference forceHoldHand;
        [SerializeField] private AnlingAttackAction anlingAttackAction;
        public override GoalInstance CreateGoalInstance(Goal goal)
        {
            
            GoalInstance goalInstance = null;
            // Keys are compared as exact, case-sensitive strings, so a goal whose key is
            // misspelled falls through to NormalGoal.
            switch (goal.Key)
            {
                case "Hunt":
                    goalInstance = new HuntGoal(goal);
                    break;
                case "Die":
                    // DieGoal receives the IPlayer component on this same GameObject, or null if
                    // there is none.
                    goalInstance = new DieGoal(goal, GetComponent<IPlayer>());
                    break;
                case "Response":
                    goalInstance = new ResponseGoal(goal, responseActions);
                    break;
                case "FollowMainPlayer":
                    goalInstance = new FollowGoal(goal, forceHoldHand);
                    break;
                case "Attack":
                    goalInstance = new AttackGoal(goal, anlingAttackAction);
                    break;
                case "Execution":
                    goalInstance = new ExecutionGoal(goal);
                    break;
                default:
                    goalInstance = new NormalGoal(goal);
                    break;
            }
            return goalInstance;
        }
    }
}
