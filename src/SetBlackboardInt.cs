/*
 * Writes the shared int's current value to the blackboard under key and always succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying;
using Undying.Service;

public class SetBlackboardInt : BehaviorDesigner.Runtime.Tasks.Action
{
    public string key;
    public SharedInt value;

    public override TaskStatus OnUpdate()
    {
        BlackboardService.SetInt(key, value.Value);
        return TaskStatus.Success;
    }
}
