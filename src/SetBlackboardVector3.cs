/*
 * Writes the shared Vector3's current value to the blackboard under key and always succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying;
using Undying.Service;

public class SetBlackboardVector3 : BehaviorDesigner.Runtime.Tasks.Action
{
    public string key;
    public SharedVector3 value;

    public override TaskStatus OnUpdate()
    {
        BlackboardService.SetVector3(key,value.Value);
        return TaskStatus.Success;
    }
}
