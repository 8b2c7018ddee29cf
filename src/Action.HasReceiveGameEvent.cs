/*
 * Conditional that subscribes to a named game event on start and stays Running until that event
 * fires. It then succeeds, and it unsubscribes when the task ends.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

public class HasReceiveGameEvent : Conditional
{
    [SerializeField] private string eventName;
    private bool hasReceived;

    public override void OnStart()
    {
        EventService.Register(eventName, OnEvent);
        // The flag is reset on each start, so every new run waits for a fresh event.
        hasReceived = false;
    }

    public override TaskStatus OnUpdate()
    {
        if (hasReceived == false)
        {
            return TaskStatus.Running;
        }

        return TaskStatus.Success;
    }

    public override void OnEnd()
    {
        EventService.UnRegister(eventName, OnEvent);
    }

    private void OnEvent(object[] args)
    {
        hasReceived = true;
    }
}
