/*
 * Behavior Designer task that turns an enemy toward point. OnStart asks the enemy AI controller to
 * play its rotate animation, and OnUpdate returns Running until the controller reports the
 * rotation done.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Enemy;

namespace Undying
{
    public class BHA_Rotate : BHA_PlayAnima
    {           
        public SharedTransform point;

        private IEnemyController ecInterface;

        private EnemyAIController enemyAiController;

        /// <summary>
        /// Resolved lazily from the IEnemyController found in OnAwake. The as cast yields null when
        /// the controller is not an EnemyAIController, and the lookup is then retried on the next
        /// access.
        /// </summary>
        private EnemyAIController _enemyAiController
        {
            get
            {
                if (enemyAiController == null)
                {
                    enemyAiController = ecInterface.GetEnemyAiController as EnemyAIController;
                }

                return enemyAiController;
            }
        }
        

        public override void OnAwake()
        {
            ecInterface = user as IEnemyController;
        }
    
        public override void OnStart()
        {
            _enemyAiController.PlayRotateAnim(point.Value);
        }

        public override TaskStatus OnUpdate()
        {
            if (_enemyAiController.CheckIsRotating())
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
