/*
 * Shown in the editor as CheckMainPlayerIsWeak; succeeds when the main player is an IPlayer
 * reporting IsWeak.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying.GameCharacter;
using SF;
using Undying.Service;

namespace Undying
{
    [TaskName("CheckMainPlayerIsWeak")]
    public class CheckMainPlayerIsZombie : Conditional
    {
        public override TaskStatus OnUpdate()
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

            // With no main player yet it keeps running instead of failing; a main player that is
            // not an IPlayer fails.
            if (mainPlayer == null)
            {
                return TaskStatus.Running;
            }

            if (!(mainPlayer is Undying.GameCharacter.Player.IPlayer player) || !player.IsWeak)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
