/*
 * Compares the enemy's current search-detect state with targetState and returns the configurable
 * _return on a match. It returns _returnElse otherwise, including when the user provides no search
 * detector; a provider whose detector is null yields Failure.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Enemy;

namespace Undying {
    public class BHCE_StateCheck: BHC_Base
    {
        [SerializeField] private SearchDetectState targetState;
        [SerializeField] private TaskStatus _return;
        [SerializeField] private TaskStatus _returnElse;
        private SearchDetect _searchDetector;
        private IEnemyController enemyController;

        public override void OnAwake()
        {
            enemyController = user as IEnemyController;
        }

        public override TaskStatus OnUpdate()
        {
            if (enemyController is ISearchDetectorProvider provider)
            {
                _searchDetector = provider.GetSearchDetector;
                if (_searchDetector == null)
                    return TaskStatus.Failure;
                if (_searchDetector.GetCurrentDetectState == targetState)
                    return _return;
            }

            return _returnElse;
        }
    }
}
