/*
 * Triggers the achievement with the given id through the achievement service and succeeds on the
 * same tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;
using Undying.Service;

namespace Undying
{
    public class TriggerAchievement : Action
    {
        public string achievementId;
        public override TaskStatus OnUpdate()
        {
            AchievementService.TriggerAchievement(achievementId);


            return TaskStatus.Success;
        }
    }
}
