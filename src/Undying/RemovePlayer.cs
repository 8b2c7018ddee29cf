/*
 * Removes, through the character service, the player registered under the chosen member type. If
 * no player matches, the task fails and nothing is removed.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Undying/Character")]
    public class RemovePlayer : Action
    {
        [SerializeField]
        private MemberType memberType;

        public override TaskStatus OnUpdate()
        {
            IPlayer player = CharacterService.GetByMemberType(memberType);
            if (player == null)
            {
                return TaskStatus.Failure;
            }
            CharacterService.RemovePlayer(player);
            return TaskStatus.Success;
        }
    }
}
