/*
 * Teleports the player for the chosen role to an anchor's position, or to a fixed vector when no
 * anchor is set. It fails only when no player is found for the role.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.GameCharacter.Player;
using Undying.Service;

public class SetPlayerPositon : Action
{
    [SerializeField] private Role role;
    [SerializeField] private Transform anchor;
    [SerializeField] private Vector3 pos;

    public override TaskStatus OnUpdate()
    {
        var player = GetPlayer();
        if (player != null)
        {
            // A player that cannot teleport is left where it is, but the task still succeeds so
            // the tree moves on.
            if (!player.CanTeleport)
            {
                return TaskStatus.Success;
            }
            player.Teleport(anchor != null ? anchor.position : pos);
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }

    private IPlayer GetPlayer()
    {
        if (role == Role.Anling)
        {
            return CharacterService.GetByMemberType(MemberType.Anling);
        }
        else if (role == Role.Cody)
        {
            return CharacterService.GetByMemberType(MemberType.Cody);
        }

        return null;
    }
}
