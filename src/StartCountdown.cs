/*
 * Starts a countdown in the countdown service under key with the shared duration, then succeeds at
 * once.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;
using System;

public class StartCountdown : BehaviorDesigner.Runtime.Tasks.Action
{
    public string key;
    public SharedInt duration;

    public override TaskStatus OnUpdate()
    {
        CountdownService.StartCountdown(key, duration.Value);
        return TaskStatus.Success;
    }
}
