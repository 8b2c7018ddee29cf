/*
 * Behavior Designer task that sends its serialized event name to the enemy controller running the
 * tree, then reports success in the same update.
 */
using Newtonsoft.Json;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHAE_CallEnemyEvent : BHA_Base
    {
        [SerializeField] string sendEvent;

        Undying.GameCharacter.Enemy.IEnemyController enemyCtrl;

        public override void OnAwake()
        {
            // Resolved once at awake from the task's user; OnUpdate calls through this reference
            // every time the task runs.
            enemyCtrl = user as Undying.GameCharacter.Enemy.IEnemyController;
        }

        public override TaskStatus OnUpdate()
        {
            enemyCtrl.CallEvent(sendEvent);
            return TaskStatus.Success;
        }
    }

}
