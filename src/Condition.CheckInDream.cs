/*
 * Succeeds while a dream system instance exists, and fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;

public class CheckInDream : Conditional
{
    public override TaskStatus OnUpdate()
    {
        if (DreamSystem.Instance != null)
        {
            return TaskStatus.Success;
        }
        return TaskStatus.Failure;
    }
}
