/*
 * Links goal instances after the agent creates them: Hunt receives the Attack goal, and Attack
 * receives the FollowMainPlayer goal. A goal that is missing or of another type is skipped by the
 * conditional calls.
 */
using SGoap;
using UnityEngine;

namespace Undying
{
    public class AnlingAIAgent : CharacterAIAgent
    {
        protected override void OnGoalInstanceInitialized()
        {
            (GetGoalInstance("Hunt") as HuntGoal)?.Init(GetGoalInstance("Attack") as AttackGoal);
            (GetGoalInstance("Attack") as AttackGoal)?.Init(GetGoalInstance("FollowMainPlayer"));
        }
    }
}
