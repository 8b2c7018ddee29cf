/*
 * Teleports the partner player to a shared position, or to a shared anchor transform whose
 * rotation is also copied. It fails if no partner exists.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

[TaskCategory("Undying")]
public class SetCodyPosition : Action
{
    [SerializeField] SharedVector3 targetPosition;
    [SerializeField] bool useTargetAnchor;
    [SerializeField] SharedTransform targetAnchor;

    public override TaskStatus OnUpdate()
    {
        var cody = CharacterService.GetPartnerPlayer();
        if (cody == null)
        {
            return TaskStatus.Failure;
        }

        // When useTargetAnchor is set, targetAnchor must hold a transform, because its Value is
        // dereferenced here.
        cody.Teleport(useTargetAnchor ? targetAnchor.Value.transform.position : targetPosition.Value);
        if (useTargetAnchor)
        {
            cody.GetTransform().rotation = targetAnchor.Value.rotation;
        }
        return TaskStatus.Success;
    }
}
