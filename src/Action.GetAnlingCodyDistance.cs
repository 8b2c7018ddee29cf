/*
 * Writes the straight-line distance between Anling and Cody into a shared float each time it runs,
 * and always succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

public class GetAnlingCodyDistance : Action
{
    [SerializeField] private SharedFloat result;
    public override TaskStatus OnUpdate()
    {
        var anling = CharacterService.GetAnling();
        var cody = CharacterService.GetCody();
        if (anling == null || cody == null)
        {
            // If either character is missing, zero is stored instead of failing the task.
            result.Value = 0;
            return TaskStatus.Success;
        }
        
        var distance = (anling.Position - cody.Position).magnitude;
        result.Value = distance;
        return TaskStatus.Success;
    }
}
