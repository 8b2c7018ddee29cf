/*
 * Sets the shared blackboard flag "ForceBreakWindow" to true and succeeds immediately.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;


public class ForceBreakWindowNextTime : Action
{
    public override TaskStatus OnUpdate()
    {
        BlackboardService.SetBool("ForceBreakWindow", true);
        return TaskStatus.Success;
    }
}
