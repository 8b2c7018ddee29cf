/*
 * Waits on a blackboard bool. A missing key fails, true succeeds, and false keeps the task running
 * so the key is checked again on the next tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Dungeon")]
    public class WaitBlackBoardBool : Action
    {
        public string key;

        public override void OnStart()
        {

        }

        public override TaskStatus OnUpdate()
        {
            if (!BlackboardService.HasBool(key)) return TaskStatus.Failure;
            if (BlackboardService.GetBool(key)) return TaskStatus.Success;
            return TaskStatus.Running;
        }
    }
}
