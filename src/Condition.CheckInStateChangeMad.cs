/*
 * Succeeds only when the game world has an Anling whose stateChangeMad flag is set, and fails
 * otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.World;

public class CheckInStateChangeMad : Conditional
{
    public override TaskStatus OnUpdate()
    {
        var anling = GameWorldBase.Instance.anling;
        if (anling != null && anling.stateChangeMad == true)
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}
