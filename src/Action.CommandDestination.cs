/*
 * Behavior tree action that looks up the player for the chosen role, sets that player's command
 * destination and move speed, and succeeds in the same tick. It fails when no player is found for
 * the role.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;
using Role = Undying.Role;

public class PlayerCommandDestination : Action
{
    [SerializeField] private Role role;
    [SerializeField] private Transform anchor;
    [SerializeField] private Vector3 destination;
    [SerializeField] private float speed = 3;

    public override TaskStatus OnUpdate()
    {
        Undying.GameCharacter.Player.IPlayer target = null;
        if (role == Role.Anling)
        {
            target = CharacterService.GetAnling();
        }
        else if (role == Role.Cody)
        {
            target = CharacterService.GetCody();
        }

        if (target == null)
        {
            return TaskStatus.Failure;
        }

        if (anchor != null)
        {
            // An assigned anchor takes priority over the fixed destination vector, and the
            // anchor's position is read at the moment this task runs.
            target.CommandDestination = anchor.position;
        }
        else
        {
            target.CommandDestination = destination;
        }

        target.CommandMoveSpeed = speed;


        return TaskStatus.Success;
    }
}
