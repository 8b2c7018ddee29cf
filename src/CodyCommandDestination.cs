/*
 * A behavior tree action that sets the partner player's command destination and always succeeds
 * after a single update.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SharedVector3 = BehaviorDesigner.Runtime.SharedVector3;
using SharedGameObject = BehaviorDesigner.Runtime.SharedGameObject;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying;

[TaskCategory("Undying/AI")]
public class CodyCommandDestination : Action
{
    [SerializeField]
    SharedTransform destinationAnchor;

    [SerializeField]
    SharedVector3 destination;

    public override TaskStatus OnUpdate()
    {
        var partner = CharacterService.GetPartnerPlayer();
        // If an anchor transform is set, it takes priority over the fixed vector. The anchor's
        // world position is sampled once, when the task runs; otherwise the shared vector is used.
        if (destinationAnchor != null && destinationAnchor.Value != null)
        {
            partner.CommandDestination = destinationAnchor.Value.position;
        }
        else
        {
            partner.CommandDestination = destination.Value;
        }
        return TaskStatus.Success;
    }
}
