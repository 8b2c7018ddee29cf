/*
 * Writes the shared bool's current value to the blackboard under key and always succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying;
using Undying.Service;

public class SetBlackboardBool : BehaviorDesigner.Runtime.Tasks.Action
{
    public string key;
    public SharedBool value;

    public override TaskStatus OnUpdate()
    {
        BlackboardService.SetBool(key, value.Value);
        return TaskStatus.Success;
    }
}
