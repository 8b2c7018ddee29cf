/*
 * Action that copies the main player's Hp into the shared float result and succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying.Service;
namespace Undying
{
    public class GetMainPlayerHp : Action
    {
        public SharedFloat result;
        public override TaskStatus OnUpdate()
        {
            result.Value = CharacterService.GetMainPlayer().Hp;

            return TaskStatus.Success;
        }
    }
}
