/*
 * Reads a bool from the blackboard by key into a shared variable, falling back to defalutValue,
 * and always succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying;
using Undying.Service;

public class GetBlackboardBool : BehaviorDesigner.Runtime.Tasks.Action
{
    public string key;
    public bool defalutValue;

    public SharedBool result;

    public override TaskStatus OnUpdate()
    {
        result.Value = BlackboardService.GetBool(key, defalutValue);
        return TaskStatus.Success;
    }
}
