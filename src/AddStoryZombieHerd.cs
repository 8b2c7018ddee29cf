/*
 * Behavior tree action that passes locationId and durationDay (default 5) to
 * ZombieService.AddStoryZombieHerd on each update, then reports Success.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using UnityEngine;

public class AddStoryZombieHerd : Action
{
    public string locationId;

    public int durationDay = 5;
    
    public override TaskStatus OnUpdate()
    {
        ZombieService.AddStoryZombieHerd(locationId, durationDay);
        
        return TaskStatus.Success;
    }
}
