/*
 * A behavior tree action that switches the partner player into or out of command mode, depending
 * on the enable flag.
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
public class CodyCommandMode : Action
{
    [SerializeField]
    bool enable;
    public override TaskStatus OnUpdate()
    {
        var partner = CharacterService.GetPartnerPlayer();
        // Fails with no side effects when there is no partner, so the tree can branch on that.
        if(partner == null)
        {
            return TaskStatus.Failure;
        }
        // The flag is fixed for each task instance, so entering and leaving command mode need
        // separate tasks.
        if (enable)
        {
            partner.EnterCommandMode();
        }
        else
        {
            partner.ExitCommandMode();
        }
        return TaskStatus.Success;
    }
}
