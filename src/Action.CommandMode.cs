/*
 * Behavior tree action that puts the player of the selected role into or out of command mode in a
 * single tick. It fails when that role's player cannot be found.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;
using Role = Undying.Role;

public class PlayerCommandMode : Action
{
    [SerializeField] private Role role;
    [SerializeField] private bool active;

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

        // Roles other than Anling and Cody leave target null, so they fail here too.
        if (target == null)
        {
            return TaskStatus.Failure;
        }

        if (active == true)
        {
            target.EnterCommandMode();
        }
        else
        {
            target.ExitCommandMode();
        }


        return TaskStatus.Success;
    }
}
