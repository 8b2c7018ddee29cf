/*
 * Action that triggers the configured end-game type through GameOverService on each update and
 * succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class BHMA_TriggerGameEnd : Action
    {
        [SerializeField]
        private EndGameType targetType;

        public override TaskStatus OnUpdate()
        {
            GameOverService.TriggerEndGame(targetType);
            return TaskStatus.Success;
        }
    }
}
