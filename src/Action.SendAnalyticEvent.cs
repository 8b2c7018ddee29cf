/*
 * Sends the configured key as a tutorial analytics event and succeeds in the same tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

public class SendAnalyticEvent : Action
{
    [SerializeField] private string eventKey;

    public override TaskStatus OnUpdate()
    {
        GameAnalyticsService.SendTutorialEvent(eventKey);
        return TaskStatus.Success;
    }
}
