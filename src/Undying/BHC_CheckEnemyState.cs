#pragma warning disable CS0618
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using UnityEngine;
using Undying.GameCharacter.Enemy;

namespace Undying
{
    public class BHC_CheckEnemyState : BHC_Base
    {
        [SerializeField] private EnemyState targetState;
        private global::IEnemyEffectStateController effectStateController;
        
        /// <summary>
        /// The controller is cached once per start; a user that is not an IEnemyController throws
        /// here.
        /// </summary>
        public override void OnStart()
        {
            var enemyController = user as IEnemyController;
            effectStateController = enemyController.GetEffectStateController;
        }

        public override TaskStatus OnUpdate()
        {
            if (effectStateController.GetCurrentState == targetState)
                return TaskStatus.Success;
            
            return TaskStatus.Failure;
        }
    }
}
#pragma warning restore CS0618
