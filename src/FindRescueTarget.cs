/*
 * Succeeds when the main player, cast to IRescueTarget, reports NeedBeRescued, and fails
 * otherwise; OnStart and OnEnd only call the base task.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Undying;
using UnityEngine;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;

public class FindRescueTarget : Conditional
{

    public override void OnStart()
    {
        base.OnStart();
    }
    public override TaskStatus OnUpdate()
    {
        if (!(CharacterService.GetMainPlayer() as IRescueTarget).NeedBeRescued)
        {
            return TaskStatus.Failure;
        }
        
        return TaskStatus.Success;
    }

    public override void OnEnd()
    {
        base.OnEnd();
    }
}
