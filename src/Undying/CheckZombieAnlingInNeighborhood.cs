/*
 * Conditional that succeeds only when the player returned by GetAnling implements IPartner and
 * stands strictly closer than checkDistance to this object.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using Object = System.Object;

namespace Undying
{
    public class CheckZombieAnlingInNeighborhood : Conditional
    {
        public float checkDistance = 5f;
            
        public override TaskStatus OnUpdate()
        {
            IPlayer anling = CharacterService.GetAnling();
            if (anling is IPartner == false)
            {
                return TaskStatus.Failure;
            }

            // The distance test is strict: with the default of 5, a player exactly 5 units away
            // makes the task fail.
            if (Vector3.Distance(anling.Position, transform.position) < checkDistance == false)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
