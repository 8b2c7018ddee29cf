/*
 * Keeps running until the current game state reaches the chosen one.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class WaitGameState : Action
    {
        public GameState state;

        public override TaskStatus OnUpdate()
        {
            // The comparison uses the enum's order, so any later state also succeeds, not only an
            // exact match.
            if (GameStateService.CurrentGameState >= state)
            {
                return TaskStatus.Success;
            }
            else
            {
                return TaskStatus.Running;
            }
        }
    }
}
