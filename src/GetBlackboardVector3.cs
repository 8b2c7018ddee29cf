/*
 * Reads a Vector3 from the blackboard by key into a shared variable, falling back to defaultValue,
 * and always succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying;
using Undying.Service;

public class GetBlackboardVector3 : BehaviorDesigner.Runtime.Tasks.Action
{
    public string key;
    public Vector3 defaultValue;

    public SharedVector3 result;

    public override TaskStatus OnUpdate()
    {
        result.Value = BlackboardService.GetVector3(key, defaultValue);
        return TaskStatus.Success;
    }
}
