/*
 * Behavior tree action that keeps returning Running on every tick until the assigned put-item area
 * reports it has been passed, then succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class CheckPutItem : Action
{
    [SerializeField] private PutItemPassTask itemArea;

    public override TaskStatus OnUpdate()
    {
        if (itemArea.isPassed)
        {
            return TaskStatus.Success;
        }
        else
        {
            return TaskStatus.Running;
        }
    }
}
