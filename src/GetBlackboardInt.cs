/*
 * Reads an int from the blackboard by key into a shared variable, falling back to defalutValue,
 * and always succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying;
using Undying.Service;

public class GetBlackboardInt : BehaviorDesigner.Runtime.Tasks.Action
{
    public string key;
    public int defalutValue;

    public SharedInt result;

    public override TaskStatus OnUpdate()
    {
        result.Value = BlackboardService.GetInt(key, defalutValue);
        return TaskStatus.Success;
    }
}
